/*
 * Base for bindable objects: derived setters call NotifyChanged, which stores the value and then
 * raises PropertyChanged by name, even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace Keysight.BenchVue.Common.ChartControl
{
    [Serializable]
    public abstract class BindableObject : INotifyPropertyChanged
    {
        #region Properties and Data Members

        protected void NotifyChanged<T>(String propertyName, ref T variable, T value)
        {
            variable = value;
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region Events and Event Handlers

        /// <summary>
        /// The event's backing field is marked NonSerialized, so attached handlers are left out
        /// when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String propertyName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

        #endregion
    }
}
