/*
 * Holds a name and a check state, plus an arbitrary attached object, and shows its name when
 * converted to text.
 */
using PropertyChanged;
using System.ComponentModel;

namespace TaltaRex.Models
{
    public class CheckItem : INotifyPropertyChanged
    {
        public CheckItem()
        {

        }

        public CheckItem(string name, bool isChecked)
        {
            Name = name;
            IsChecked = isChecked;

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public bool IsChecked { get; set; }
        public object Obj { get; set; }

        public override string ToString()
        {
            // A null Name makes this return null.
            return Name;
        }
    }
}
