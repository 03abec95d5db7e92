using System.ComponentModel;

namespace TaltaRex.Models.BaseModels
{
    /// <summary>
    /// Base of the models: the record id and change notification.
    /// </summary>
    public class AIS_OBJECT : INotifyPropertyChanged
    {
        private int? _id;

        public int? ID
        {
            get { return _id; }
            set
            {
                if (Equals(_id, value))
                    return;
                var oldValue = ID;
                _id = value;
                var newValue = ID;
                OnPropertyChanged("ID", oldValue, newValue);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Setters call this only after they have seen a real change, so the values are not
        /// compared again here.
        /// </summary>
        protected void OnPropertyChanged(string name, object oldValue, object newValue)
        {
            OnPropertyChanged(name);
        }

        public void RaisePropertyChanged(string name)
        {
            OnPropertyChanged(name);
        }
    }
}
