using PLCSim.ViewModels;
using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using PLCSim.View;

namespace PLCSim
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view model is passed in and becomes the data context, so bindings and OnClosing
        /// depend on it.
        /// </summary>
        public MainWindow(MainViewModel mainViewModel)
        {
            InitializeComponent();
            DataContext = mainViewModel;
        }

        /// <summary>
        /// When the window is closing trigger the View Model's exit application command
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing goes ahead only when exitApplication returns true; false keeps the window
            // open.
            e.Cancel = !((MainViewModel)DataContext).exitApplication();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Shuts the application down once the main window closes, even if other windows are
            // still open.
            Application.Current.Shutdown();
        }

        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reacts only when the text box itself has focus, not when a child holds it.
            if (((Control)sender).IsFocused == true)
            {
                switch (e.Key)
                {
                    case Key.Escape:
                    case Key.Enter:
                        // Moving focus to the focusable dock panel takes it away from the text
                        // box, which ends the edit.
                        mainDockPanel.Focus();
                        break;
                }
            }
        }

        private void TextBoxSelectAllOnClick(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        /// <summary>
        /// The rung's type picker has already set the new type through its binding; this refreshes
        /// the program after the change, with the rung as the command parameter.
        /// </summary>
        private void RungTypeDropDownClosed(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).plcRungTypeCommand.Execute(((FrameworkElement)sender).DataContext);
        }

        public void ScrollToRung(int rungIndex)
        {
            // The container is null when that rung has not been generated, for example under
            // virtualization, and then nothing is scrolled.
            if (plcRungsItemsControl.ItemContainerGenerator.ContainerFromIndex(rungIndex) is ContentPresenter container)
            {
                container.BringIntoView();
            }
        }
    }
}
