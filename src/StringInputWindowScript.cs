/*
 * Reusable text prompt window: Initialize sets the title, message, placeholder and callback, and
 * pressing the done button or submitting the field passes the typed text to that callback and
 * closes the window. The first Initialize stores the layout height and text alignment so
 * SetMultiLine can switch back from multi-line mode later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
    public class StringInputWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        private TMP_InputField input = null;
        [SerializeField]
        private TextMeshProUGUI text = null;
        [SerializeField]
        private TextMeshProUGUI inputText = null;
        [SerializeField]
        private Button doneButton = null;
        [SerializeField]
        private LayoutElement layoutElement = null;
        [SerializeField]
        private float multiLineHeight = 200f;

        protected Action<string> action;
        protected TMPro.VerticalAlignmentOptions origAlignment;
        protected bool firstInit = true;
        protected float preferredHeight = 42f;

        public void Initialize(string title, string text, string placeholderText, Action<string> action)
        {
            Initialize(title);
            if (firstInit)
            {
                // Captured only once, so later SetMultiLine changes are not mistaken for the
                // original values.
                firstInit = false;
                preferredHeight = layoutElement.preferredHeight;
                origAlignment = inputText.verticalAlignment;
            }
            this.action = action;
            this.text.text = text;
            doneButton.SetOnClick(this.OkClicked);
            input.text = "";
            input.placeholder.GetComponent<TextMeshProUGUI>().text = placeholderText;
            // Old listeners are removed so a reused window does not also call callbacks from
            // earlier openings.
            input.onSubmit.RemoveAllListeners();
            input.onSubmit.AddListener((string x) =>
            {
                OkClicked();
            });
            input.onFocusSelectAll = true;
        }

        public override void Open()
        {
            base.Open();
            input.ActivateInputField();
        }

        public void SetInputText(string val)
        {
            // Sets the text without firing change events and also writes it to the text component
            // so it shows at once.
            input.SetTextWithoutNotify(val);
            input.textComponent.text = val;
        }

        public void SetMultiLine(bool multiLine)
        {
            if(layoutElement != null)
            {
                layoutElement.preferredHeight = multiLine ? multiLineHeight : preferredHeight;
            }
            input.lineType = multiLine ? TMP_InputField.LineType.MultiLineNewline : TMP_InputField.LineType.SingleLine;
            inputText.verticalAlignment = multiLine ? VerticalAlignmentOptions.Bottom : origAlignment;
        }

        protected void OkClicked()
        {
            // The callback gets the text before the window closes.
            action.Invoke(input.text);
            Close();
        }
    }
}
