using System;
using System.ComponentModel;
using System.Windows;

namespace PLCSim.View
{
    public partial class MemoryEditWindow : Window
    {
        public MemoryEditWindow()
        {
            this.InitializeComponent();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        /// <summary>
        /// Override the codeBehind method for the Window_Closing event.
        /// This method overrides the default behavior of closing the window
        /// When the user closes the window, we hide it instead, retaining
        /// the existing state of the window for the next open.
        /// </summary>

        private void MemoryEditWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing is always cancelled and the window is hidden, so the same instance and its
            // state are reused on the next open.
            e.Cancel = true;
            Hide();
        }
    }
}
