/*
 * Backs the memory edit window, which shows the model's work bits and hold bits through properties
 * that read and replace the model's own collections. The window is created once with this view
 * model as its data context and is then shown, brought forward or hidden on each toggle.
 */
using System.Windows;

using PLCSim.Model;
using PLCSim.Utils;
using PLCSim.View;
using System.Collections.ObjectModel;

namespace PLCSim.ViewModels
{
    public class MemoryEditViewModel : BaseViewModel
    {
        private MemoryEditWindow memoryEditWindow;
        private PlcModel model;
        
        // GETTERS AND SETTERS
        public ObservableCollection<PlcWorkBit> PlcWorkBits
        {
            get { return model.plcWorkBits; }
            // The setter swaps the collection on the shared model itself, so the main view model's
            // plcWorkBits sees the new instance too.
            set { model.plcWorkBits = value; updateProperty("PlcWorkBits"); }
        }
        
        public ObservableCollection<PlcHoldBit> PlcHoldBits
        {
            get { return model.plcHoldBits; }
            set { model.plcHoldBits = value; updateProperty("PlcHoldBits"); }
        }

        // CONSTRUCTOR
        public MemoryEditViewModel(PlcModel model)
        {
            this.model = model;
            memoryEditWindow = new MemoryEditWindow();
            memoryEditWindow.DataContext = this;
        }

        // FUNCTIONS
        public void toggleWindow()
        {
            // A visible window that is not active is brought to the front, a visible and active
            // one is hidden, and a hidden one is shown; hiding keeps the same window object for
            // the next toggle.
            if(memoryEditWindow.IsVisible)
            {
                if (memoryEditWindow.IsActive == false)
                    memoryEditWindow.Activate();
                else
                    memoryEditWindow.Hide();
            }
            else
            {
                if(memoryEditWindow == null)
                {
                    memoryEditWindow = new MemoryEditWindow();
                    memoryEditWindow.DataContext = this;
                }
                memoryEditWindow.Show(); ;
            }
        }
    }
}
