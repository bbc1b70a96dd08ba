/*
 * Code-behind for a WPF window that only loads its XAML-defined content.
 */
using System.Windows;

namespace PLCSim.View
{
    public partial class LogicEditWindow : Window
    {
        public LogicEditWindow()
        {
            this.InitializeComponent();
        }
    }
}
