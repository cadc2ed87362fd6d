/*
 * Opens the attached TextMeshPro label's text as a URL.
 */
using UnityEngine;
using TMPro;

public class HyperLink : MonoBehaviour
{
    public void OpenLink()
    {
        Application.OpenURL(GetComponent<TextMeshProUGUI>().text);
    }
}
