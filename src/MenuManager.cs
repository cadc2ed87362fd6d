/*
 * Keeps one shared MenuManager: the first to wake becomes instance, and later copies remove only
 * their own component.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    void Awake()
    {
        if (instance == null) {
            instance = this;
        }
        else {
            Destroy(this);
        }

        
    }

}
