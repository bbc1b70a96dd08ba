/*
 * Backs the local I/O window and exposes the model's real-time clock and simulated units for
 * binding. The window is created in the constructor but shown only through toggleWindow, which
 * cycles between showing, activating and hiding it. Hiding rather than closing keeps the same
 * window reusable.
 */
using System.Windows;
using System.Windows.Input;
using PLCSim.View;
using PLCSim.Model;
using System.Collections.ObjectModel;

namespace PLCSim.ViewModels
{
    public class IOWindowViewModel : BaseViewModel
    {
        private PlcModel model;
        private LocalIOWindow localIOWindow;
        public ICommand saveRTCChangesCommand { get; set; }

        public RealTimeClock RealTimeClock
        {
            get { return model.realTimeClock; }
            set
            {
                // The setter replaces the shared model's clock and then notifies bindings.
                model.realTimeClock = value;
                updateProperty("RealTimeClock");
            }
        }
        public ObservableCollection<SimulatedUnit> SimulatedUnits
        {
            get { return model.simulatedUnits; }
            // Unlike RealTimeClock, replacing the collection raises no change notification.
            set { model.simulatedUnits = value; }
        }

        private bool _WindowFocused;
        public bool WindowFocused
        {
            get { return _WindowFocused; }
            set
            {
                _WindowFocused = value;
                updateProperty("WindowFocused");
            }
        }

        public IOWindowViewModel(PlcModel model)
        {
            this.model = model;

            localIOWindow = new LocalIOWindow()
            {
                DataContext = this
            };

            saveRTCChangesCommand = new RelayCommand(x => saveRTCChanges());
        }

        public void toggleWindow()
        {
            // A visible window in the background is brought forward first; only a visible, active
            // window is hidden by the toggle.
            if (localIOWindow.IsVisible)
            {
                if (!localIOWindow.IsActive)
                    localIOWindow.Activate();
                else
                    close();
            }
            else
                open();
        }
        /// <summary>
        /// A new window is created when the current one is not loaded, because a window that was
        /// closed rather than hidden cannot be shown again.
        /// </summary>
        private void open()
        {
            if (!localIOWindow.IsLoaded)
            {
                localIOWindow = new LocalIOWindow()
                {
                    DataContext = this
                };
            }
            localIOWindow.Show();
        }
        private void close()
        {
            localIOWindow.Hide();
        }

        private void saveRTCChanges()
        {
            // Applies the clock's pending edits when the save command runs.
            RealTimeClock.pushPendingChanges();
        }
    }
}
