// Stand-in for TextMesh Pro (TMPro), used because the real TextMesh Pro can't be had here.
// Text sizes are estimated: each character is half the font size wide, each line 1.2 font sizes high.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
    }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }
    public enum TextWrappingModes { NoWrap, Normal }

    internal static class TextMeasure
    {
        /// <summary>
        /// Any text between angle brackets is removed as a tag, whereas TextMesh Pro strips only
        /// tags it recognises and shows unknown ones as text, so this can measure such text as
        /// shorter than TextMesh Pro would.
        /// </summary>
        static readonly Regex s_Tags = new Regex("<[^<>]*>");
        internal static string Plain(string s, bool rich) => string.IsNullOrEmpty(s) ? "" : rich ? s_Tags.Replace(s, "") : s;
        internal static float Width(string s, float size, bool rich)
        {
            int max = 0;
            foreach (var line in Plain(s, rich).Split('\n')) max = Math.Max(max, line.Length);
            return max * size * 0.5f;
        }
        internal static float Height(string s, float size, bool rich, float wrapWidth)
        {
            int perLine = wrapWidth > 0 ? Math.Max(1, (int)(wrapWidth / (size * 0.5f))) : int.MaxValue;
            int n = 0;
            foreach (var line in Plain(s, rich).Split('\n')) n += Wrap(line, perLine);
            return n * size * 1.2f;
        }
        // Word wrap: words move to the next line whole; a word longer than a line is broken.
        static int Wrap(string line, int perLine)
        {
            int lines = 1, used = 0;
            foreach (var w in line.Split(' '))
            {
                int len = w.Length, need = used == 0 ? len : used + 1 + len;
                if (need <= perLine) { used = need; continue; }
                if (used > 0) lines++;
                while (len > perLine) { lines++; len -= perLine; }
                used = len;
            }
            return lines;
        }
    }

    public class TMP_FontAsset : ScriptableObject { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        string m_Text = "";
        TMP_FontAsset m_Font;
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public void SetText(string value) => text = value;
        public TMP_FontAsset font { get => m_Font ?? TMP_Settings.defaultFontAsset; set => m_Font = value; }
        public float fontSize { get; set; } = 36;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableWordWrapping { get => textWrappingMode == TextWrappingModes.Normal; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        float WrapWidth(float width) => enableWordWrapping && width > 0 ? width : 0;
        public float preferredWidth => TextMeasure.Width(m_Text, fontSize, richText);
        public float preferredHeight => TextMeasure.Height(m_Text, fontSize, richText, WrapWidth(rectTransform.rect.width));
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string s, float width, float height)
        {
            float w = TextMeasure.Width(s, fontSize, richText);
            return new Vector2(width > 0 ? Math.Min(w, width) : w, TextMeasure.Height(s, fontSize, richText, WrapWidth(width)));
        }
        public float minWidth => 0; public float flexibleWidth => -1;
        public float minHeight => 0; public float flexibleHeight => -1;
        public int layoutPriority => 0;
    }

    public class TextMeshProUGUI : TMP_Text { }

    // Typing reaches a focused field through Engine.TypeText (the stand-in's host driver).
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        string m_Text = "", m_Original = "";
        int m_Caret;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string value) => SetText(value, false);
        void SetText(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_Caret = Math.Min(m_Caret, value.Length);
            if (textComponent != null) textComponent.text = value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (notify) onValueChanged.Invoke(value);
        }
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
            if (!isFocused) { isFocused = true; m_Caret = m_Text.Length; m_Original = m_Text; onSelect.Invoke(m_Text); }
        }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
        public override void OnSelect(BaseEventData e) => ActivateInputField();
        public override void OnDeselect(BaseEventData e) { DeactivateInputField(); onDeselect.Invoke(m_Text); }
        public void OnPointerClick(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        // A focused field takes Return (submit) and Escape (end the edit) from the keyboard.
        void Update()
        {
            // Only Return, keypad Enter and Escape are read here, so arrow keys, Home, End and
            // Delete do nothing and the caret moves only by typing and Backspace, while TextMesh
            // Pro's field handles those keys.
            if (!isFocused) return;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) TypeChars("\n");
            else if (Input.GetKeyDown(KeyCode.Escape)) TypeChars("\u001b");
        }

        // '\b' deletes, '\n' submits a single-line field, '\u001b' puts the text from before the edit back and ends it.
        internal void TypeChars(string chars)
        {
            if (!isFocused) return;
            foreach (char c in chars)
            {
                if (c == '\b') { if (m_Caret > 0) { int p = m_Caret - 1; SetText(m_Text.Remove(p, 1), true); m_Caret = p; } }
                else if (c == '\u001b') { SetText(m_Original, true); DeactivateInputField(); }
                else if (c == '\n' && lineType != LineType.MultiLineNewline)
                {
                    onSubmit.Invoke(m_Text); DeactivateInputField();
                    EventSystem.current?.SetSelectedGameObject(null);
                    return;
                }
                else if (characterLimit <= 0 || m_Text.Length < characterLimit)
                {
                    int at = Math.Min(m_Caret, m_Text.Length);
                    SetText(m_Text.Insert(at, c.ToString()), true);
                    m_Caret = at + 1;
                }
            }
        }
    }
}
