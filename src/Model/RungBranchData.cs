/*
 * Four flags for the directions in which a rung branch connects. The setters and clear change the
 * fields without raising any event. updateAll raises PropertyChanged for all four, so bound views
 * see changes only after updateAll is called.
 */
using System.ComponentModel;

namespace PLCSim.Model
{
    public class RungBranchData : INotifyPropertyChanged
    {
        bool _Left;
        bool _Right;
        bool _Up;
        bool _Down;

        public bool Left 
        {
            get => _Left; 
            set => _Left = value;
        }

        public bool Right
        {
            get => _Right;
            set => _Right = value;
        }

        public bool Up
        {
            get => _Up;
            set => _Up = value;
        }

        public bool Down
        {
            get => _Down;
            set => _Down = value;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void updateProperty(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void updateAll() 
        {
            updateProperty("Up");
            updateProperty("Down");
            updateProperty("Left");
            updateProperty("Right");
        }

        public void clear() 
        {
            Left = false;
            Right = false;
            Up = false;
            Down = false;
        }
    }
}
