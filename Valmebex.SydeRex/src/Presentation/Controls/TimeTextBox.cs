/*
 * Keeps the text and the TimeSpan Time dependency property in step both ways. Typing parses the
 * text into Time, and any change to Time rewrites the text as hours, minutes and seconds (after
 * the days, when there are any), using the culture's time separator. The m_HandleTextChanged flag
 * is off while the control writes its own text, so the TextChanged that follows is not parsed
 * again. Text that fails to parse is at once replaced by the current Time, and losing focus runs
 * the parse once more.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Valmebex.SydeRex.Presentation.Controls
{
    internal class TimeTextBox : TextBox
    {
        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            "Time", typeof(TimeSpan), typeof(TimeTextBox),
            new PropertyMetadata(default(TimeSpan), OnTimeChanged));

        private static void OnTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var unit = sender as TimeTextBox;
            // Text written by TimeToText itself is not rewritten. A Time change that comes from a
            // successful parse does rewrite the text, so typed input is reformatted as soon as it
            // parses.
            if (unit.m_HandleTextChanged)
            {
                unit.TimeToText();
            }
        }

        public TimeTextBox()
        {
            sep = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
            TimeToText();
        }

        string sep = string.Empty;
        bool m_HandleTextChanged = true;
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!m_HandleTextChanged)
            {
                return;
            }
            TexttoTime();
        }

        int m_SelectionStart;
        int m_SelectionLength;

        protected override void OnSelectionChanged(System.Windows.RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            TexttoTime(true);
        }

        private void TexttoTime(bool revertOnFailure = false)
        {
            TimeSpan r;
            if (TimeSpan.TryParse(Text, out r))
            {
                Time = r;
                return;
            }

            // error: revert to old time
            TimeToText();
        }

        private void TimeToText()
        {
            m_SelectionStart = SelectionStart;
            m_SelectionLength = SelectionLength;

            m_HandleTextChanged = false;
            // Each separator is escaped for the custom format. With ':' the format is hh\:mm\:ss,
            // so 1 hour 5 minutes shows as 01:05:00; hh is only the hours part, so whole days are
            // shown before it, as 1.01:05:00, and parse back.
            Text = Time.ToString(string.Format(Time.Days != 0 ? "d\\.hh\\{0}mm\\{0}ss" : "hh\\{0}mm\\{0}ss", sep));
            SelectionStart = m_SelectionStart;
            SelectionLength = m_SelectionLength;
            m_HandleTextChanged = true;
        }
    }

}
