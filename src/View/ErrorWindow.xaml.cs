/*
 * Shows an error message whose OK button shuts down the whole application with exit code 1.
 */
using System.Windows;

namespace PLCSim.View
{
    public partial class ErrorWindow : Window
    {
        public ErrorWindow(string errorString)
        {
            this.InitializeComponent();
            this.errorText.Text = errorString;
            okButton.Click += exitApplication;
        }

        private void exitApplication(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown(1);
        }
    }
}
