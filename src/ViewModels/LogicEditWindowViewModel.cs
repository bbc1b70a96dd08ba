/*
 * Creates a LogicEditWindow bound to this view model without showing it; callers display it
 * through the logicEditWindow property.
 */
using System.Windows;
using PLCSim.View;

namespace PLCSim.ViewModels
{
    public class LogicEditWindowViewModel : BaseViewModel
    {
        public LogicEditWindow logicEditWindow { get; set; }
        public LogicEditWindowViewModel()
        {
            logicEditWindow = new LogicEditWindow();
            logicEditWindow.DataContext = this;
        }

    }
}
