/*
 * A text box that limits its text to digits with an optional leading plus sign. Each accepted edit
 * and each selection change is recorded. An edit that breaks the rule is undone by restoring the
 * last recorded text and selection, and m_HandleTextChanged keeps that restore from being checked
 * again.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation.Controls
{
    class PhoneNumberTextBox : TextBox
    {
        public PhoneNumberTextBox()
            : base()
        {
        }

        private string m_AllowedChars = "+0123456789";
        private string m_LastText = string.Empty;
        private bool m_HandleTextChanged = true;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Empty text is neither checked nor recorded, so clearing the box is always allowed.
            if (string.IsNullOrEmpty(this.Text))
            {
                return;
            }

            if (!this.m_HandleTextChanged)
            {
                return;
            }

            if (this.IsTextValid())
            {
                this.Backup();
            }
            else
            {
                Revert();
            }
        }

        private int m_SelectionStart;
        private int m_SelectionLength;

        protected override void OnSelectionChanged(System.Windows.RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);

            this.Backup();
        }

        private bool IsTextValid()
        {
            // A plus sign anywhere but the first position rejects the text: "+44" passes and "4+4"
            // fails.
            if (this.Text.LastIndexOf('+') > 0)
            {
                return false;
            }

            if (!this.Text.All(p => this.m_AllowedChars.Contains(p)))
            {
                return false;
            }

            return true;
        }

        private void Backup()
        {
            this.m_LastText = this.Text;
            this.m_SelectionStart = this.SelectionStart;
            this.m_SelectionLength = this.SelectionLength;
        }

        private void Revert()
        {
            this.m_HandleTextChanged = false;
            // Setting Text here raises OnTextChanged, which returns at once because the flag is
            // cleared.
            this.Text = m_LastText;
            this.SelectionStart = m_SelectionStart;
            this.SelectionLength = m_SelectionLength;
            this.m_HandleTextChanged = true;
        }
    }
}
