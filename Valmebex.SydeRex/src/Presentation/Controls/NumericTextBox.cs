/*
 * A text box that edits a decimal Value kept within MinValue and MaxValue. Every edit is parsed
 * with the current culture. Text that parses, or that could still become a number, is accepted,
 * and its parsed, clamped number is copied into Value at once; any other non-empty edit is undone
 * by restoring the last accepted text and selection. Losing focus or pressing Enter commits the
 * number and rewrites the text with at most NumberOfDecimals decimals. The m_HandleTextChanged and
 * m_HandleValueChanged flags break the loop between Text and Value updates, so any write to either
 * must set and reset them in pairs.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valmebex.SydeRex.Presentation.Controls
{
    class NumericTextBox : TextBox 
    {
        public bool UseMinAndMax
        {
            get { return (bool)GetValue(UseMinAndMaxProperty); }
            set { SetValue(UseMinAndMaxProperty, value); }
        }
        public static readonly DependencyProperty UseMinAndMaxProperty = DependencyProperty.Register("UseMinAndMax", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(true));

        [Category("Valmebex")]
        public bool SelectAllOnClick
        {
            get { return (bool)GetValue(SelectAllOnClickProperty); }
            set { SetValue(SelectAllOnClickProperty, value); }
        }
        public static readonly DependencyProperty SelectAllOnClickProperty = DependencyProperty.Register("SelectAllOnClick", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));

        [Category("Common")]
        public decimal MaxValue
        {
            get { return (decimal)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(decimal), typeof(NumericTextBox), new PropertyMetadata(1000M));
        
        [Category("Common")]
        public decimal MinValue
        {
            get { return (decimal)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(decimal), typeof(NumericTextBox), new PropertyMetadata(0M));

        [Category]
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register
            (
                "Value",
                typeof(decimal), 
                typeof(NumericTextBox),
                new FrameworkPropertyMetadata(
                    0M, 
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnValueChanged)
                    ));

        /// <summary>
        /// Runs for Value changes made by bindings or code. Changes made while m_HandleValueChanged
        /// is false, which come from OnTextChanged, are skipped so that typed text is not
        /// rewritten. With MaxValue 1000, setting 2000 clamps to 1000 and sets that value, which
        /// re-enters here with 1000, falls to the else branch and shows "1000".
        /// </summary>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var num = (NumericTextBox)sender;
            if (!num.m_HandleValueChanged)
            {
                return;
            }

            decimal val = (decimal)e.NewValue;
            if (num.CoerceValue(ref val))
            {
                num.SetCurrentValue(ValueProperty, val);
            }
            else
            {
                // Keeps the text edit below from coming back here through OnTextChanged.
                num.m_HandleValueChanged = false;
                num.SetText(val);
                num.m_HandleValueChanged = true;
            }
        }

        [Category("Common")]
        public int NumberOfDecimals
        {
            get { return (int)GetValue(NumberOfDecimalsProperty); }
            set { SetValue(NumberOfDecimalsProperty, value); }
        }

        public static readonly DependencyProperty NumberOfDecimalsProperty = DependencyProperty.Register
            (
                "NumberOfDecimals",
                typeof(int),
                typeof(NumericTextBox),
                new PropertyMetadata(0)
            );

        public NumericTextBox() 
            : base()
        {
            this.LostFocus += new RoutedEventHandler(NumericTextBox_LostFocus);
            this.GotFocus += new RoutedEventHandler(NumericTextBox_GotFocus);
            this.SetText(this.Value);
        }

        void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets the first keystroke replace the whole number.
            SelectAll();
        }

        void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text goes through Revert instead of being committed.
            if(string.IsNullOrEmpty(this.Text))
            {
                Revert();
            }
            else
            {
                // m_TextValue is the number parsed and clamped from the last accepted edit, so
                // out-of-range input is committed as its clamped result. With MaxValue 1000,
                // typing 1500 sets Value to 1000 at once, and on focus loss the box reads "1000".
                this.SetCurrentValue(ValueProperty, this.m_TextValue);
                this.SetText(this.Value);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (e.IsUp)
                {
                    if (string.IsNullOrEmpty(this.Text))
                    {
                        Revert();
                    }
                    else
                    {
                        this.SetCurrentValue(ValueProperty, this.m_TextValue);
                        this.SetText(this.Value);
                    }

                    // After committing, focus moves on to the next control as if Tab had been
                    // pressed.
                    this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }

            base.OnKeyUp(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The base runs first, so TextChanged listeners see every edit, including edits that
            // are undone below.
            base.OnTextChanged(e);
            
            if (!this.m_HandleTextChanged)
            {
                return;
            }

            // Cleared while handling, so that the Revert below does not re-enter this method and
            // SetText leaves the user's text alone.
            this.m_HandleTextChanged = false;

            decimal val;
            if (this.IsTextValid(out val))
            {
                // Records the accepted text and caret, so a later bad keystroke can be undone back
                // to this point.
                this.Backup();
                m_TextValue = val;
                // Suppresses OnValueChanged, so that setting Value from the typed text does not
                // reformat what the user is still typing.
                this.m_HandleValueChanged = false;
                this.SetCurrentValue(ValueProperty, val);
                this.m_HandleValueChanged = true;
            }
            else if (!string.IsNullOrEmpty(this.Text))
            {
                // A non-empty edit that fails validation is undone; empty text is not reverted
                // here.
                Revert();
            }

            this.m_HandleTextChanged = true;
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Keeps the caret backup current as the user moves it, so Revert puts the caret back
            // where it last was; empty text is not recorded.
            if (!string.IsNullOrEmpty(this.Text))
            {
                this.Backup();
            }
        }

        /// <summary>
        /// Digits only; IsTextValid adds the culture's decimal separator and negative sign.
        /// </summary>
        private string m_AllowedChars = "0123456789";
        private string m_LastText = string.Empty;
        /// <summary>
        /// Cleared around programmatic edits so that the matching change handler skips them.
        /// </summary>
        private bool m_HandleTextChanged = true;
        private bool m_HandleValueChanged = true;

        /// <summary>
        /// Reports whether the text is acceptable and, through value, the number it stands for,
        /// clamped to range. Text that parses is always accepted and empty text never is. Other
        /// text that does not parse is still accepted, as 0, when the negative sign appears only
        /// at the start, there is at most one decimal separator, and every character is a digit,
        /// separator or sign. This lets partial input stand while the user types.
        /// </summary>
        private bool IsTextValid(out decimal value)
        {
            string groupSep = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
            string decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string negativeSign = CultureInfo.CurrentCulture.NumberFormat.NegativeSign;
            string allowedChars = this.m_AllowedChars + decSep + negativeSign;

            value = 0;

            // A lone negative sign is accepted as 0, so the user can start typing a negative
            // number.
            if (this.Text == negativeSign)
            {
                return true;
            }

            if (!decimal.TryParse(this.Text, out value))
            {
                if (string.IsNullOrEmpty(this.Text) || this.Text.LastIndexOf(negativeSign) > 0)
                {
                    return false;
                }

                if (this.Text.Where(p => p.ToString() == decSep).Count() > 1)
                {
                    return false;
                }

                if (!this.Text.All(p => allowedChars.Contains(p)))
                {
                    return false;
                }
            }

            // The return value is not needed here, because value is adjusted in place.
            this.CoerceValue(ref value);

            return true;
        }

        private int m_SelectionStart;
        private int m_SelectionLength;
        /// <summary>
        /// True while Revert restores the text and selection, so the selection events this causes
        /// do not overwrite the backup being restored.
        /// </summary>
        private bool m_IsReverting = false;
        private decimal m_TextValue;

        private void Backup()
        {
            if (this.m_IsReverting)
            {
                return;
            }

            this.m_LastText = this.Text;
            this.m_SelectionStart = this.SelectionStart;
            this.m_SelectionLength = this.SelectionLength;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.SelectAllOnClick)
            {
                this.SelectAll();
            }
        }

        private void Revert()
        {
            // The text is replaced with handlers suppressed, so the restored text is neither
            // validated again nor backed up over itself.
            this.m_HandleTextChanged = false;
            this.m_IsReverting = true;
            this.Text = m_LastText;
            this.SelectionStart = m_SelectionStart;
            this.SelectionLength = m_SelectionLength;
            this.m_IsReverting = false;
            this.m_HandleTextChanged = true;
        }

        private void SetText(decimal value)
        {
            // Does nothing while OnTextChanged is handling an edit, so text the user is typing is
            // never replaced.
            if (!m_HandleTextChanged)
            {
                return;
            }

            // With NumberOfDecimals 2 the format is "0.##", so 3.14159 shows "3.14" and 5 shows
            // "5"; with 0 the format "0." rounds to a whole number.
            string newText = value.ToString("0." + new String('#', this.NumberOfDecimals));
            this.Text = newText;
            this.Backup();
        }
        
        /// <summary>
        /// Clamps val into MinValue..MaxValue when UseMinAndMax is set and returns true only when it
        /// had to change it. MaxValue is checked first, so if MinValue exceeds MaxValue, a too-large
        /// value ends up at MaxValue.
        /// </summary>
        private bool CoerceValue(ref decimal val)
        {
            if (!this.UseMinAndMax)
            {
                return false;
            }

            if (val > this.MaxValue)
            {
                val = this.MaxValue;
                return true;
            }
            else if (val < this.MinValue)
            {
                val = this.MinValue;
                return true;
            }

            return false;
        }
    }
}
