/*
 * Runs the key-rebinding menu. The children of this object are categories, and each category holds
 * binding rows whose GameObject names are the PlayerPrefs keys that KeyBindings reads. Clicking a
 * row's button calls SetNewKeyBinding, which starts listening. Update then polls every KeyCode
 * until one is pressed, saves it under the button's parent name and updates the button label.
 * Saving or resetting also pushes the new bindings to the local player, if there is one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class KeyboardEventSystem : MonoBehaviour
{
    public bool IsListening
    {
        get => isListening;
        // Setting this to false also clears selectedButton, so a stopped listen can never save to
        // a stale button.
        private set
        {
            isListening = value;
            if (!isListening)
            {
                this.selectedButton = null;
            }
        }
    }

    private bool isListening;
    private Button selectedButton;
    private Array allKeyCodes;

    private void Awake()
    {
        // Cached once, because Update walks this whole array every frame while listening.
        allKeyCodes = Enum.GetValues(typeof(KeyCode));
        SetButtonTextToCorrespondingKeyBindings();
    }

    // Sets every button text to its saved key binding.
    void SetButtonTextToCorrespondingKeyBindings()
    {
        foreach (Transform category in transform)
        {
            foreach (Transform keyMapping in category.transform)
            {
                if (PlayerPrefs.HasKey(keyMapping.name))
                {
                    // Assumes each row's first child is the button and that a Text sits in or
                    // under it; a row with no children throws here.
                    keyMapping.GetChild(0).GetComponentInChildren<Text>().text = PlayerPrefs.GetString(keyMapping.name);
                }
            }
        }
    }

    /// <summary>
    /// Writes the defaults only once, guarded by the HasKeyBindings flag. Unlike ResetKeyBindings,
    /// it does not write AimWeaponKey, so that binding keeps its KeyBindings default.
    /// </summary>
    void FirstTimeSetUp()
    {
        if (PlayerPrefs.HasKey("HasKeyBindings")) return;

        PlayerPrefs.SetInt("HasKeyBindings", 1);
        
        PlayerPrefs.SetString("ThrowKey", KeyCode.Mouse0.ToString());
        PlayerPrefs.SetString("ReloadKey", KeyCode.R.ToString());
        PlayerPrefs.SetString("CancelThrowKey", KeyCode.Mouse1.ToString());
        
        PlayerPrefs.SetString("ForwardKey", KeyCode.W.ToString());
        PlayerPrefs.SetString("LeftKey", KeyCode.A.ToString());
        PlayerPrefs.SetString("BackwardsKey", KeyCode.S.ToString());
        PlayerPrefs.SetString("RightKey", KeyCode.D.ToString());
        PlayerPrefs.SetString("SprintKey", KeyCode.LeftShift.ToString());
        PlayerPrefs.SetString("CrouchKey", KeyCode.C.ToString());
        PlayerPrefs.SetString("InteractKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("KickGrandsonKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("JumpKey", KeyCode.Space.ToString());
        PlayerPrefs.Save();
    }

    public void ResetKeyBindings()
    {
        PlayerPrefs.SetString("ThrowKey", KeyCode.Mouse0.ToString());
        PlayerPrefs.SetString("ReloadKey", KeyCode.R.ToString());
        PlayerPrefs.SetString("AimWeaponKey", KeyCode.Mouse1.ToString());
        PlayerPrefs.SetString("CancelThrowKey", KeyCode.Mouse1.ToString());

        PlayerPrefs.SetString("ForwardKey", KeyCode.W.ToString());
        PlayerPrefs.SetString("LeftKey", KeyCode.A.ToString());
        PlayerPrefs.SetString("BackwardsKey", KeyCode.S.ToString());
        PlayerPrefs.SetString("RightKey", KeyCode.D.ToString());
        PlayerPrefs.SetString("SprintKey", KeyCode.LeftShift.ToString());
        PlayerPrefs.SetString("CrouchKey", KeyCode.C.ToString());
        PlayerPrefs.SetString("InteractKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("KickGrandsonKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("JumpKey", KeyCode.Space.ToString());
        PlayerPrefs.Save();

        SetButtonTextToCorrespondingKeyBindings();
        // Labels are refreshed before the local player re-reads its bindings, so the UI and the
        // controls both show the restored defaults.
        if (GameManager.GetLocalPlayer() != null) { GameManager.GetLocalPlayer().SetUCTPKeyBindings(); }
    }

    private void OnDisable()
    {
        // Closing the menu mid-listen cancels the rebinding, so no later key press is saved.
        IsListening = false;
    }

    public void SetNewKeyBinding(Button b)
    {
        IsListening = true;
        // Assigned after IsListening is set to true, because the setter only clears the button
        // when listening stops.
        selectedButton = b;
    }

    private void Update()
    {
        if (!IsListening) { return; }

        // If several keys go down in the same frame, the first one found is saved. Listening then
        // stops and selectedButton becomes null, so later calls return early in SaveNewKeyBinding.
        foreach (KeyCode keyCode in allKeyCodes)
        {
            if (Input.GetKeyDown(keyCode))
            {
                TryNewKeyBinding(keyCode);
            }
        }
    }

    private void TryNewKeyBinding(KeyCode newKeyBinding)
    {
        SaveNewKeyBinding(newKeyBinding);
        IsListening = false;
    }

    private bool IsKeyValid(KeyCode newKeyBinding)
    {
        return true;
    }

    private void SaveNewKeyBinding(KeyCode newKeyBinding)
    {
        if (selectedButton == null) { return; }

        // The binding's PlayerPrefs key comes from the button's parent name, which is the same row
        // name that SetButtonTextToCorrespondingKeyBindings reads.
        PlayerPrefs.SetString(selectedButton.transform.parent.name, newKeyBinding.ToString());
        selectedButton.GetComponentInChildren<Text>().text = newKeyBinding.ToString();
        PlayerPrefs.Save();

        //update the player's user control parameters.
        if (GameManager.GetLocalPlayer() != null)
        {
            GameManager.GetLocalPlayer().SetUCTPKeyBindings();
        }
    }
}
