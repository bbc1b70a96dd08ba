using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace PLCSim.View
{
    public partial class InputEditWindow : Window
    {

        public InputEditWindow()
        {
            this.InitializeComponent();
        }

        private void hourPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Hour fields accept 0 to 23 and may hold the "*" wildcard.
            validTimeValueLimitTextInput(sender, e, 23, true);
        }

        private void minutePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Minute fields accept 0 to 59 and have no wildcard; an empty field shows "00".
            validTimeValueLimitTextInput(sender, e, 59, false);
        }


        private void comparatorPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Comparator values are limited to 0 to 1024.
            numericValueLimitTextInput(sender, e, 0, 1024);
        }

        /// <summary>
        /// Limits the possible text for a text box designated to input a numeric value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numericValueLimitTextInput(object sender, TextCompositionEventArgs e, int minVal, int maxVal)
        {
            // An empty box is given "0" so that the check below tests the whole value and not only
            // the new character.
            if (((TextBox)sender).Text.Length == 0)
            {
                ((TextBox)sender).Text = "0";
            }
            if (checkRegex(e.Text, "[0-9]"))  // if user enters a digit
            {
                // A lone "0" is cleared before the digit is added, so typing 5 yields "5" and not
                // "05".
                if (((TextBox)sender).Text == "0")
                    ((TextBox)sender).Text = "";
                // The new character is tested appended to the end of the text, for example "10"
                // plus "2" gives 102, which is accepted when the maximum is 1024.
                e.Handled = !inputTextInRange(((TextBox)sender).Text + e.Text, minVal, maxVal);
            }
            else
            {
                e.Handled = true;
            }
        }

        private void validTimeValueLimitTextInput(object sender, TextCompositionEventArgs e, int maxVal, bool hasWildCard)
        {
            if (((TextBox)sender).Text.Length == 0)
            {
                if (hasWildCard)
                {
                    ((TextBox)sender).Text = "*";
                }
                else
                {
                    ((TextBox)sender).Text = "00";
                }
            }

            if (checkRegex(e.Text, hasWildCard ? "[0-9*]" : "[0-9]"))  // if user enters a digit or wildcard
            {
                // The "*" or "00" placeholder is cleared so the first typed character replaces it.
                if (((TextBox)sender).Text == "*" || ((TextBox)sender).Text == "00")
                {
                    ((TextBox)sender).Text = "";
                }
                // The first character in an empty box is accepted without a range check; later
                // characters are checked against maxVal, which a "*" never passes.
                if (((TextBox)sender).Text.Length > 0)
                {
                    e.Handled = !inputTextInRange(((TextBox)sender).Text + e.Text, 0, maxVal);
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Check to see if an input is valid with the designated regex string
        /// </summary>
        /// <param name="input">A string to check if it is valid with the regexString</param>
        /// <param name="regexString">A regex string to check if the text is valid with</param>
        /// <returns>True if the input matches the regexString, False otherwise</returns>
        public static bool checkRegex(string input, string regexString)
        {
            // A new Regex is built on every call; the pattern only has to match somewhere inside
            // the input.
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
                // Parse throws on empty text, non-digits or values beyond the Int32 range, and
                // each of these counts as out of range.
                int number = System.Int32.Parse(input);
                return (number >= minVal && number <= maxVal);
            }
            catch
            {
                return false;
            }
        }

    }
}
