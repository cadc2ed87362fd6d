// Plain stand-in for TextMeshPro, written for this project so that the game's scripts build and run
// outside Unity. It is not TextMeshPro: texts hold strings, and the input field takes what the host
// types.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text { get; set; } = "";

        /// <summary>True between ActivateInputField and DeactivateInputField: the host types into it.</summary>
        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField(bool clearSelection = false) => isFocused = false;
    }
}
