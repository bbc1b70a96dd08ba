/*
 * Holds an editable text note. Before each change it records an undo snapshot through
 * ActionManager, and after the change it raises PropertyChanged for both "AnnotationString" and
 * "Annotation". The constructor sets the text directly, so creating one records nothing and raises
 * no event.
 */
using System.ComponentModel;

namespace PLCSim.Model
{
    public class Annotation : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        private string? _AnnotationString;

        public string? AnnotationString
        {
            get
            {
                return _AnnotationString;
            }
            set
            {
                if (_AnnotationString != value)
                {
                    // The snapshot is taken before the field changes, so undo restores the
                    // previous text.
                    ActionManager.Instance.pushNewActionToUndoStack();
                    _AnnotationString = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnnotationString"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Annotation"));
                }
            }
        }

        public Annotation(string? value)
        {
            _AnnotationString = value;
        }

        public override string? ToString()
        {
            return AnnotationString;
        }
    }
}
