/*
 * Keeps one static instance. A second copy removes only this component, not its GameObject; Start
 * and Update do nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GSimSceneManager : MonoBehaviour
{

    public static GSimSceneManager instance;

    void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
