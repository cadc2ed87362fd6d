/*
 * Drives the menu's skin chooser. It seeds PlayerPrefs with unlock flags and chosen skins, then
 * restores the saved granny and toddler skins. It lets the player step through the children of
 * whichever holder is current. Each step shows one child, updates the lock text and the granny
 * head look, and saves the choice only if that skin's PlayerPrefs flag is 1. isGranny selects the
 * holder, the camera target each frame and which saved index skinIndex returns to. The back button
 * listener is added in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkinController : MonoBehaviour
{
    public GameObject toddlerLock;
    public GameObject grannyLock;
    public Camera cam;
    public Transform startTR;
    public Transform toddlerTR;
    public float lerpSpeed;
    public float rotLerpSpeed;
    /// <summary>
    /// Position of the shown child in the current holder; reset to the granny or toddler saved
    /// index when the view switches.
    /// </summary>
    public int skinIndex;

    /// <summary>
    /// Sibling indices of the last unlocked skin chosen for each character; they stay 0 when the
    /// saved name matches no branch.
    /// </summary>
    private int grannySkinIndex;
    private int toddlerSkinIndex;

    /// <summary>
    /// Starts true because the chooser opens on the granny.
    /// </summary>
    private bool isGranny = true;

    public Transform grannySkinHolder;
    public Transform toddlerSkinHolder;

    public TextMeshProUGUI toddlerLockText;
    public TextMeshProUGUI grannyLockText;

    public SkinnedMeshRenderer grannyHead;
    public GameObject pumkinHead;
    public GameObject grannyEyes;

    public Material grannySkin;
    public Material grannyInvisibleSkin;

    public Transform SkinHolder
    {
        get
        {
            if (isGranny)
                return grannySkinHolder;

            return toddlerSkinHolder;
        }
    }

    void Start()
    {
        UnlockDefaultSkin();

        GSimMainMenu.instance.backButton.AddListener(BackButton);

        LoadSavedSkins();
    }

    /// <summary>
    /// Only missing keys are written, so saved unlocks and choices survive restarts; DefaultSkin is
    /// the one flag seeded as unlocked (1).
    /// </summary>
    private void UnlockDefaultSkin()
    {
        if (!PlayerPrefs.HasKey("DefaultSkin"))
            PlayerPrefs.SetInt("DefaultSkin", 1);

        if (!PlayerPrefs.HasKey("BabyDollSkin"))
            PlayerPrefs.SetInt("BabyDollSkin", 0);

        if (!PlayerPrefs.HasKey("NinjaSkin"))
            PlayerPrefs.SetInt("NinjaSkin", 0);

        if (!PlayerPrefs.HasKey("VenDollSkin"))
            PlayerPrefs.SetInt("VenDollSkin", 0);

        if (!PlayerPrefs.HasKey("PumkinHead"))
            PlayerPrefs.SetInt("PumkinHead", 0);

        if (!PlayerPrefs.HasKey("ChosenToddlerSkin"))
            PlayerPrefs.SetString("ChosenToddlerSkin", "DefaultSkin");

        if (!PlayerPrefs.HasKey("ChosenGrannySkin"))
            PlayerPrefs.SetString("ChosenGrannySkin", "DefaultSkin");

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Maps saved names to fixed sibling indices, so the child order under each holder must match,
    /// for example the toddler's NinjaSkin must be child 2.
    /// </summary>
    private void LoadSavedSkins()
    {
        string grannySkin = PlayerPrefs.GetString("ChosenGrannySkin");

        if (grannySkin == "DefaultSkin")
        {
            grannySkinIndex = 0;
        }
        else if (grannySkin == "PumkinHead")
        {
            grannySkinIndex = 1;
        }

        // The menu opens in the granny view, so the chooser starts from her saved skin.
        skinIndex = grannySkinIndex;

        string toddlerSkin = PlayerPrefs.GetString("ChosenToddlerSkin");

        if (toddlerSkin == "DefaultSkin")
        {
            toddlerSkinIndex = 0;
        }
        else if (toddlerSkin == "BabyDollSkin")
        {
            toddlerSkinIndex = 1;
        }
        else if (toddlerSkin == "NinjaSkin")
        {
            toddlerSkinIndex = 2;
        }
        else if (toddlerSkin == "VenDollSkin")
        {
            toddlerSkinIndex = 3;
        }

        // Hides every toddler skin first so only the saved one ends up visible.
        foreach (Transform skin in toddlerSkinHolder)
            skin.gameObject.SetActive(false);

        toddlerSkinHolder.GetChild(toddlerSkinIndex).gameObject.SetActive(true);

        // Granny skins are not toggled as children here: index 0 shows the normal head material
        // and eyes, while index 1 swaps in the invisible material and the pumpkin head.
        if(grannySkinIndex == 0)
        {
            grannyLockText.text = "";
            pumkinHead.gameObject.SetActive(false);
            grannyHead.material = this.grannySkin;
            grannyEyes.gameObject.SetActive(true);
        }
        else if(grannySkinIndex == 1)
        {
            grannyLockText.text = "";
            grannyHead.material = grannyInvisibleSkin;
            pumkinHead.gameObject.SetActive(true);
            grannyEyes.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the chooser to the granny view and its saved index and hides both lock overlays;
    /// Update then moves the camera back.
    /// </summary>
    public void BackButton()
    {
        grannyLockText.text = "";
        toddlerLockText.text = "";
        grannyLock.gameObject.SetActive(false);
        toddlerLock.gameObject.SetActive(false);
        isGranny = true;
        skinIndex = grannySkinIndex;
    }

    /// <summary>
    /// Ignores a request for the character already shown; otherwise restores that character's saved
    /// index and shows it without touching PlayerPrefs.
    /// </summary>
    public void SwitchCharacters(bool _isGranny)
    {
        if (isGranny == _isGranny)
            return;

        isGranny = _isGranny;

        if (isGranny)
        {
            skinIndex = grannySkinIndex;
        }
        else
        {
            skinIndex = toddlerSkinIndex;
        }

        SetSkinActive();
    }

    /// <summary>
    /// Wraps forward: with three children, index 2 becomes 0.
    /// </summary>
    public void NextSkin()
    {
        skinIndex++;

        if (skinIndex >= SkinHolder.transform.childCount)
        {
            skinIndex = 0;
        }

        ChangeSkin();
    }

    /// <summary>
    /// Wraps backward: from 0 it goes to childCount - 1.
    /// </summary>
    public void PreviousSkin()
    {
        skinIndex--;

        if (skinIndex < 0)
        {
            skinIndex = SkinHolder.transform.childCount - 1;
        }

        ChangeSkin();
    }

    /// <summary>
    /// Shows the skin and sets its text and look first. An unlocked skin then clears the lock and
    /// becomes the saved choice. A locked one shows its lock but keeps the old saved index and
    /// PlayerPrefs, so BackButton and SwitchCharacters fall back to the last unlocked skin.
    /// </summary>
    private void ChangeSkin()
    {
        SetSkinActive();
        UpdateUnlockText();

        if (IsSkinUnlocked(SkinHolder.transform.GetChild(skinIndex).name))
        {
            if (isGranny)
            {
                PlayerPrefs.SetString("ChosenGrannySkin", SkinHolder.transform.GetChild(skinIndex).name);
                // The sibling index of child skinIndex is skinIndex itself, so this stores the
                // shown position.
                grannySkinIndex = grannySkinHolder.transform.GetChild(skinIndex).GetSiblingIndex();
                grannyLockText.text = "";
                grannyLock.gameObject.SetActive(false);
            }
            else
            {
                PlayerPrefs.SetString("ChosenToddlerSkin", SkinHolder.transform.GetChild(skinIndex).name);
                toddlerSkinIndex = toddlerSkinHolder.transform.GetChild(skinIndex).GetSiblingIndex();
                toddlerLockText.text = "";
                toddlerLock.gameObject.SetActive(false);
            }
        }
        else
        {
            if (isGranny)
            {
                grannyLock.gameObject.SetActive(true);
            }
            else
            {
                toddlerLock.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// A missing key counts as locked; only a stored 1 unlocks.
    /// </summary>
    bool IsSkinUnlocked(string skinName)
    {
        if (PlayerPrefs.HasKey(skinName) && PlayerPrefs.GetInt(skinName) == 1)
        {
            return true;
        }

        return false;
    }

    void SetSkinActive()
    {
        foreach (Transform child in SkinHolder)
        {
            child.gameObject.SetActive(false);
        }

        SkinHolder.GetChild(skinIndex).gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the hint for the first active child of the current holder. Hints are written whether or
    /// not the skin is unlocked, and ChangeSkin clears them for unlocked ones. An unknown name
    /// stops the search and leaves the text unchanged.
    /// </summary>
    private void UpdateUnlockText()
    {
        if (isGranny)
        {
            toddlerLockText.text = "";
            foreach (Transform child in SkinHolder)
            {
                // SetSkinActive leaves one child active, so the first active match is the shown
                // skin.
                if (child.gameObject.activeInHierarchy)
                {
                    if (child.name == "DefaultSkin")
                    {
                        grannyLockText.text = "";
                        pumkinHead.gameObject.SetActive(false);
                        grannyHead.material = this.grannySkin;
                        grannyEyes.gameObject.SetActive(true);
                        return;
                    }
                    else if (child.name == "PumkinHead")
                    {
                        grannyLockText.text = "Find one of the alternate endings on the Halloween map";
                        grannyHead.material = grannyInvisibleSkin;
                        pumkinHead.gameObject.SetActive(true);
                        grannyEyes.gameObject.SetActive(false);
                        return;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        else
        {
            grannyLockText.text = "";
            foreach (Transform child in SkinHolder)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    if (child.name == "DefaultSkin")
                    {
                        toddlerLockText.text = "";
                        return;
                    }
                    else if (child.name == "BabyDollSkin")
                    {
                        toddlerLockText.text = "Find one of the alternate endings on the Halloween map";
                        return;
                    }
                    else if (child.name == "NinjaSkin")
                    {
                        toddlerLockText.text = "Can be unlocked by killing the granny with black throwing knives";
                        return;
                    }
                    else if (child.name == "VenDollSkin")
                    {
                        toddlerLockText.text = "Find one of the alternate endings on the Halloween map";

                        return;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each frame moves the camera a fraction of the way toward the current character's pose, so it
    /// eases in; Lerp clamps the factor, so a value of 1 or more snaps.
    /// </summary>
    void Update()
    {
        if (isGranny)
        {
            cam.transform.position = Vector3.Lerp(cam.transform.position, startTR.position, Time.deltaTime * lerpSpeed);
            cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, startTR.rotation, Time.deltaTime * rotLerpSpeed);
        }
        else
        {
            cam.transform.position = Vector3.Lerp(cam.transform.position, toddlerTR.position, Time.deltaTime * lerpSpeed);
            cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, toddlerTR.rotation, Time.deltaTime * rotLerpSpeed);
        }
    }

    private void OnDestroy()
    {
        GSimMainMenu.instance.backButton.RemoveListener(BackButton);
    }
}
