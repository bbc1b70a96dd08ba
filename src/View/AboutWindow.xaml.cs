/*
 * Shows the about dialog, reading an RTF license into a rich text box and plain help text from
 * fixed files under the user's roaming application data folder.
 */
using System;
using System.IO;
using System.Windows;

namespace PLCSim.View
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            string docsPath = Environment.ExpandEnvironmentVariables(@"%APPDATA%\WTE Ltd\QUARORIA PLC Configuration Tool\");
            try
            {
                using (FileStream licenseStream = new FileStream(docsPath + @"Docs\license.rtf", FileMode.Open, FileAccess.Read))
                {
                    licenseDisplayTextBox.Selection.Load(licenseStream, DataFormats.Rtf);
                }
                // Collapses the selection to an empty range at its start.
                licenseDisplayTextBox.Selection.Select(licenseDisplayTextBox.Selection.Start, licenseDisplayTextBox.Selection.Start);
                aboutTextBlock.Text = File.ReadAllText(docsPath + @"Docs\HelpText.txt");
            }
            catch (Exception e)
            {
                // Any read error shows only its message, and the window still opens.
                MessageBox.Show(e.Message);
            }
        }
    }
}
