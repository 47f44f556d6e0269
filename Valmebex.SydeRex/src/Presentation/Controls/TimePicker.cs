/*
 * A text box for editing a DateTime Value as text. Typing is limited to digits, the letters A, M
 * and P in either case, spaces and the culture's time and date separators; any other character
 * undoes the edit. The full text is parsed only when focus leaves, and it is then either committed
 * to Value or replaced by the last accepted text. Changes to Value, from a binding or from the
 * commit, come back through TimeChanged into SetText, which writes the value's default string form
 * and records it as the accepted text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Linq;
using System;
using System.ComponentModel;

namespace Valmebex.SydeRex.Presentation.Controls
{
    class TimePicker : TextBox 
    {
        /// <summary>
        /// The default is DateTime.Now read once, when the type is initialized, so every TimePicker
        /// gets that same moment.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register
         (
             "Value",
             typeof(DateTime),
             typeof(TimePicker),
             new FrameworkPropertyMetadata(
                 DateTime.Now,
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                 new PropertyChangedCallback(TimeChanged)
                 ));

        private DateTime m_time;

        [Category("Common")]
        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void TimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timePicker = (TimePicker)d;
            DateTime time;
            // The new value is turned into a string and parsed back; if it fails to parse, the
            // text is left as it is.
            if (DateTime.TryParse(e.NewValue.ToString(), out time))
            {
                timePicker.SetText(time);
            }
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // Empty or unparsable text is replaced by the last accepted text, and Value stays
            // unchanged.
            if(string.IsNullOrEmpty(Text))
            {
                Revert();
            }
            else if (!IsTimeValid())
            {
                Revert();
            }
            else 
            {
                Backup();
                // Convert.ToDateTime uses the current culture, so a time on its own, such as
                // "14:30", gets today's date.
                m_time = Convert.ToDateTime(this.Text);
                // Setting Value raises TimeChanged when the value differs, and that rewrites the
                // text in the default format.
                Value = m_time;
            }
        }

        private string m_LastText = string.Empty;
        public string m_allowedChars = "0123456789AMPamp";
        /// <summary>
        /// Read once per instance, when the control is created.
        /// </summary>
        private string timeSeperator = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
        private string dateSeperator = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
        private bool m_HandleTextChanged = true;

        public TimePicker()
            : base()
        {
            // m_time has not been assigned yet here, so the first text comes from the default
            // DateTime rather than from Value.
            this.SetText(m_time);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!this.m_HandleTextChanged)
            {
                return;
            }

            // Cleared while checking, so that Revert's own change to Text is not checked again.
            this.m_HandleTextChanged = false;

            // Only the characters are checked here; whether they form a valid time is left to
            // OnLostFocus.
            if (!isCharsOK())
            {
                Revert();
            }
            
            this.m_HandleTextChanged = true;
        }

        private bool IsTimeValid()
        {
           DateTime result;
          if(DateTime.TryParse(Text, out result))
          {
              return true;
          }
          return false; 
        }

        private int m_SelectionStart;
        private int m_SelectionLength;

        private void Backup()
        {
            if (this.IsReverting)
            {
                return;
            }

            this.m_SelectionStart = this.SelectionStart;
            this.m_SelectionLength = this.SelectionLength;
            this.m_LastText = this.Text;
        }

        private bool IsReverting = false;

        private void Revert()
        {
            this.m_HandleTextChanged = false;

            this.IsReverting = true;
            this.Text = m_LastText;
            this.SelectionStart = m_SelectionStart;
            this.SelectionLength = m_SelectionLength;
            this.IsReverting = false;

            this.m_HandleTextChanged = true;
        }

        private bool isCharsOK()
        {
            // In a culture whose separators are ":" and "/", "01/02/2024 10:45" passes and "10.45"
            // is undone.
            string allowedChars = m_allowedChars + timeSeperator + dateSeperator + " ";
            if (!this.Text.All(p => allowedChars.Contains(p)))
            {
                return false;
            }

            return true;
        }

        public void SetText(DateTime value)
        {
            // Does nothing while a text edit is being handled.
            if (!m_HandleTextChanged)
            {
                return;
            }

            m_time = new DateTime();
            string newText = value.ToString();
            // Cleared so that the written text is not character-checked and reverted.
            this.m_HandleTextChanged = false;
            this.Text = newText;
            this.Backup();
            this.m_HandleTextChanged = true;
        }
    }
}
