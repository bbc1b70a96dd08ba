using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace PLCSim.View
{
    public partial class LocalIOWindow : Window
    {
        
        public LocalIOWindow()
        {
            this.InitializeComponent();
        }

        protected override void OnActivated(System.EventArgs e)
        {
            base.OnActivated(e);
        }

        /// <summary>
        /// Limits the possible text for a text box designated to input an analog input value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void adcPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits are accepted, with no range limit on analog input values.
            e.Handled = !checkRegex(e.Text, "[0-9]");  // if not digit set handled flag to true
        }

        private void hourPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Hour field for local I/O, 0 to 23, with no wildcard, unlike the input edit window.
            numericValueLimitTextInput(sender, e, 0, 23);
        }

        private void minutePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            numericValueLimitTextInput(sender, e, 0, 59);
        }

        /// <summary>
        /// Limits the possible text for a text box designated to input a numeric value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numericValueLimitTextInput(object sender, TextCompositionEventArgs e, int minVal, int maxVal)
        {
            TextBox textBox = (TextBox)sender;
            // Kept so the box can be restored if the keystroke is rejected, because the code below
            // changes Text first.
            string oldValue = textBox.Text;
            if (textBox.Text.Length == 0)
            {
                // An empty box is filled with "00", which is then cleared when a digit is typed.
                textBox.Text = "00";
            }
            
            if (checkRegex(e.Text, "[0-9]"))  // if user enters a digit
            {
                if (textBox.Text == "00")
                    textBox.Text = "";
            }
            else
            {
                e.Handled = true;
            }

            // Selected text is removed first so that typed characters replace it; the caret is
            // then moved to the end.
            if (textBox.SelectionLength > 0)
            {
                textBox.Text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
                textBox.Select(textBox.Text.Length,0);
            }

            // A non-digit stays rejected; a digit is rejected when the value leaves the range.
            e.Handled = e.Handled || !inputTextInRange(((TextBox)sender).Text + e.Text, minVal, maxVal);
            if (e.Handled)
                textBox.Text = oldValue;
        }

        /// <summary>
        /// Check to see if an input is valid with the designated regex string
        /// </summary>
        /// <param name="input">A string to check if it is valid with the regexString</param>
        /// <param name="regexString">A regex string to check if the text is valid with</param>
        /// <returns>True if the input matches the regexString, False otherwise</returns>
        public static bool checkRegex(string input, string regexString)
        {
            Regex regex = new Regex(regexString);
            return regex.IsMatch(input);           
        }

        /// <summary>
        /// Checks to see if the input number is within the defined range
        /// </summary>
        /// <param name="input">A string of digits defining a number to check if it is within a defined range</param>
        /// <param name="minVal">The lower limit of the defined range</param>
        /// <param name="maxVal">The upper limit of the defined range</param>
        /// <returns>True if the input number is between the minVal and maxVal, False otherwise</returns>
        public static bool inputTextInRange(string input, int minVal, int maxVal)
        {
            try
            {
                int number = System.Int32.Parse(input);
                return (number >= minVal && number <= maxVal);
            }
            catch
            {
                return false;
            }
        }

        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (((UIElement)sender).IsFocused == true)
            {
                switch (e.Key)
                {
                    case Key.Escape:
                    case Key.Enter:
                        // An empty box is set to "0" when the edit ends, so no empty value is left
                        // behind.
                        if (((TextBox)sender).Text == "")
                            ((TextBox)sender).Text = "0";
                        // Moving focus to the focusable grid takes it away from the text box,
                        // ending the edit.
                        mainGrid.Focus();
                        break;
                }
            }
        }

        private void TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender as TextBox).SelectAll();
        }
    }
}
