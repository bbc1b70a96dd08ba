/*
 * Filters keystrokes in the output edit window's text boxes through preview input handlers that
 * set e.Handled to reject a character before the TextBox inserts it. Timer and counter fields take
 * up to six digits, the analog field takes values up to 1023, and the macro field is limited by
 * line count and length.
 */
using PLCSim.Model;
using PLCSim.ViewModels;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PLCSim.View
{
    public partial class OutputEditWindow : Window
    {
        public OutputEditWindow()
        {
            InitializeComponent();
        }

        // Allow only 0-9 for timers and counter settings
        private void TimerCounterValuePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // An empty box is first set to "0", even if the keystroke is then rejected; a later
            // digit then replaces that lone zero.
            if (((TextBox)sender).Text.Length == 0)
            {
                ((TextBox)sender).Text = "0";
            }
            if (checkAgainstRegex(e.Text, @"[0-9]"))
            {
                if (((TextBox)sender).Text == "0")
                {
                    ((TextBox)sender).Text = "";
                }
                // Length is checked after insertion: with "12345" a sixth digit gives 6 and is
                // allowed, while a seventh is rejected.
                e.Handled = !checkInputLength(((TextBox)sender).Text + e.Text, 6);
            }
            else
            {
                e.Handled = true;
            }
        }

        // Allow only max 8 lines with a maximum of 300 chars
        private void MacroStringPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The 300 limit uses the text before insertion, so at 299 characters one more is still
            // accepted.
            if ((((TextBox)sender).Text + e.Text).Split("\n").Length > 8
                || ((TextBox)sender).Text.Length >= 300)
            {
                e.Handled = true;
            }
        }

        private void MacroStringPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (((TextBox)sender).Text.Split("\n").Length >= 8)
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                }
            }
        }

        // Analog set 0-1023
        private void AnalogSetPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (((TextBox)sender).Text.Length == 0)
            {
                ((TextBox)sender).Text = "0";
            }
            if (checkAgainstRegex(e.Text, @"[0-9]"))
            {
                if (((TextBox)sender).Text == "0")
                {
                    ((TextBox)sender).Text = "";
                }
                // Over the limit the keystroke is dropped and the text is clamped: "102" plus "4"
                // parses to 1024, so the box shows "1023".
                if (int.Parse(((TextBox)sender).Text + e.Text) > 1023)
                {
                    e.Handled = true;
                    ((TextBox)sender).Text = "1023";
                }
            }
            else
            {
                e.Handled = true;
            }
        }
        private static bool checkAgainstRegex(string input, string regexText)
        {
            try
            {
                Regex RX = new Regex(regexText);
                return RX.IsMatch(input);
            }
            catch
            {
                return false;
            }
        }

        private static bool checkInputLength(string input, int maxLen)
        {
            return (input.Length <= maxLen);
        }
    }
}
