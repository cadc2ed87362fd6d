/*
 * Provides on-screen prompt strings, built at each read from the current key bindings, so rebound
 * keys show up straight away. LanguageFilter picks the milder wording for the kick and grab
 * prompts. Awake loads that flag from PlayerPrefs, and Start copies it onto the escape menu's
 * language toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextManager : MonoBehaviour
{
    public static bool LanguageFilter;
    public static string InsanityEatText
    {
        get
        {
            return "Press " + KeyBindings.KickGrandsonKey.ToString() + " to take a little nibble";
        }
    }

    public static string KickingText
    {
        get
        {
            if(LanguageFilter)
            {
                return "Press " + KeyBindings.KickGrandsonKey.ToString() + " to launch that little kid";
            }
            return "Press " + KeyBindings.KickGrandsonKey.ToString() + " to launch that little shit";
        }
    }

    public static string GrabbingText
    {
        get
        {
            if (LanguageFilter)
            {
                return "Press " + KeyBindings.KickGrandsonKey.ToString() + " to grab that little kid";
            }
            return "Press " + KeyBindings.KickGrandsonKey.ToString() + " to grab that little shit";
        }
    }

    public static string InteractText
    {
        get
        {
            return "Press " + KeyBindings.InteractKey.ToString() + " to interact";
        }
    }

    public static string DementiaTaskText
    {
        get
        {
            return "I can't remember what I have to do. I need my dementia pills. I think they're the green pill bottles.";
        }
    }

    void Awake()
    {
        if (PlayerPrefs.HasKey("LanguageFilter"))
        {
            // Stored as an int: 0 turns the filter off and any other value turns it on. With no
            // saved key, the static value is left as it was.
            if(PlayerPrefs.GetInt("LanguageFilter") == 0)//if its false
            {
                LanguageFilter = false;
            }
            else
            {
                LanguageFilter = true;
            }
        }
    }

    void Start()
    {
        RectTransform[] list = EscapeMenu.instance.transform.GetChild(0).GetComponentsInChildren<RectTransform>(true);
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].name == "LanguageToggle")
            {
                // Sets the toggle to the loaded value without firing its change callback, and the
                // search stops at the first match.
                list[i].GetComponent<Toggle>().SetIsOnWithoutNotify(LanguageFilter);
                break;
            }
        }
    }
}
