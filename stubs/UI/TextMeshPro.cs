// Stand-in for TextMeshPro (TMPro): TMP_Text and its UI/world forms, TMP_FontAsset, TMP_InputField
// and TMP_Dropdown (its caption shows the picked option). Text is kept, not drawn; the input
// field's and dropdown's events fire as TMP's do (a change through the property notifies; the
// ...WithoutNotify forms do not).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextOverflowModes { Overflow, Truncate }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : Graphic
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public TMP_FontAsset font { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the world.</summary>
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        /// <summary>Checks a typed character: returns it (or a replacement) to accept, '\0' to refuse.</summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_Text = "";
        int m_CharacterLimit;
        int m_Caret;
        bool m_Focused;
        // Focusing selects the whole text (TMP's onFocusSelectAll); the next character typed replaces it.
        bool m_AllSelected;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();

        public OnValidateInput onValidateInput { get; set; }

        public Graphic placeholder { get; set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            value ??= "";
            // What is typed stops at the limit (0 means none).
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_Caret > m_Text.Length) m_Caret = m_Text.Length;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        /// <summary>
        /// Types characters at the caret (the first over the text, when focusing selected it) as the
        /// keyboard does: each goes through onValidateInput,
        /// stops at characterLimit, and fires onValueChanged. (TMP's Append is protected; it is
        /// public here so the host's keyboard stand-in types through it.)
        /// </summary>
        public void Append(string input)
        {
            if (input == null) return;
            foreach (char typed in input)
            {
                char c = onValidateInput != null ? onValidateInput(m_Text, m_Caret, typed) : typed;
                if (c == '\0') continue;
                if (m_AllSelected) { m_Text = ""; m_Caret = 0; m_AllSelected = false; }
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) break;
                m_Text = m_Text.Insert(m_Caret, c.ToString());
                m_Caret++;
                onValueChanged.Invoke(m_Text);
            }
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public int caretPosition
        {
            get => m_Caret;
            set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); m_AllSelected = false; }
        }

        public bool isFocused => m_Focused;

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
            m_Caret = m_Text.Length;
            m_AllSelected = m_Text.Length > 0;
        }

        /// <summary>Ends editing: the field loses focus and onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_AllSelected = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>The text that shows the picked option.</summary>
        public TMP_Text captionText { get; set; }

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var text in options) m_Options.Add(new OptionData(text));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        void Start() => RefreshShownValue();

        /// <summary>Writes the picked option's text into the caption text.</summary>
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "" : "";
        }
    }
}
