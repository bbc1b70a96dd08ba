using PLCSim.Utils;
using PLCSim.ViewModels;

namespace PLCSim.Model
{
    /// <summary>
    /// Base of every model object: its use count, its annotation slots and the hooks through which
    /// the model refreshes it from the engine or commits and discards its pending edits.
    /// </summary>
    public class PlcObject : BaseViewModel
    {
        private int _UseCount;

        /// <summary>
        /// How many rung inputs and outputs refer to this object.
        /// </summary>
        public virtual int UseCount
        {
            get => _UseCount;
            set
            {
                _UseCount = value;
                updateProperty("UseCount");
            }
        }

        public Annotation[] Annotations { get; set; }

        public virtual void resetUsageCount()
        {
            UseCount = 0;
        }

        public virtual void updateRuntimeData()
        {
        }

        /// <summary>
        /// Re-reads the object from the engine, which also resets its pending fields.
        /// </summary>
        public virtual void updateConfigurationData()
        {
            discardPendingChanges();
        }

        public virtual void pushPendingChanges()
        {
        }

        public virtual void discardPendingChanges()
        {
        }

        public PlcObject()
        {
            Annotations = new Annotation[PlcConstants.maxAnnotationsPerObject];
            for (int i = 0; i < Annotations.Length; i++)
                Annotations[i] = new Annotation("");
        }
    }
}
