using System;
using System.Globalization;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    /// <summary>
    /// A NumericUpDown that tells when a typed value outside Minimum..Maximum was pulled back into
    /// the range, and that can validate the text as it is typed.
    /// </summary>
    public class NumericUpdownEx : NumericUpDown
    {
        private bool mValidateOnTextChanged;

        /// <summary>
        /// Raised after a typed value outside the range was replaced by the nearest bound; the
        /// event carries the text that was typed.
        /// </summary>
        public event StringEventHandler ValueAutocorrected;

        /// <summary>
        /// When set, the text is validated at each change the user makes instead of only when the
        /// box loses focus or Value is read.
        /// </summary>
        public bool ValidateOnTextChanged
        {
            get { return mValidateOnTextChanged; }
            set { mValidateOnTextChanged = value; }
        }

        protected override void ValidateEditText()
        {
            string typed = Text;
            decimal number;
            bool outOfRange = decimal.TryParse(typed, NumberStyles.Number, CultureInfo.CurrentCulture, out number)
                && (number < Minimum || number > Maximum);

            base.ValidateEditText();

            if (outOfRange)
                OnValueAutocorrected(new StringEventArgs(typed));
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // Leaving the box validates the typed text as Enter does; the base would clamp it silently.
            if (UserEdit)
                ValidateEditText();
            base.OnLostFocus(e);
        }

        protected virtual void OnValueAutocorrected(StringEventArgs e)
        {
            if (ValueAutocorrected != null)
                ValueAutocorrected(this, e);
        }

        protected override void OnTextBoxTextChanged(object source, EventArgs e)
        {
            base.OnTextBoxTextChanged(source, e);
            if (mValidateOnTextChanged)
                ValidateEditText();
        }
    }
}
