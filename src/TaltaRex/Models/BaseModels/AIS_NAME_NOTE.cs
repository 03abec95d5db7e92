/*
 * Adds a name and a free-text note to AIS_OBJECT. Each setter ignores a value that is ordinally
 * equal to the current one; otherwise it stores the value and passes the property name with the
 * old and new values to OnPropertyChanged.
 */
using System;

namespace TaltaRex.Models.BaseModels
{
    public class AIS_NAME_NOTE : AIS_OBJECT
    {
        private string _name;

        public string NAME
        {
            get { return _name; }
            set
            {
                // The comparison is ordinal, so a change of letter case alone counts as a change.
                // Null equals null, so clearing an already-null name raises nothing.
                if (String.Equals(_name, value, StringComparison.Ordinal))
                    return;
                var oldValue = NAME;
                _name = value;
                var newValue = NAME;
                OnPropertyChanged("NAME", oldValue, newValue);
            }
        }
        

        private string _note;

        public string NOTE
        {
            get { return _note; }
            set
            {
                if (String.Equals(_note, value, StringComparison.Ordinal))
                    return;
                var oldValue = NOTE;
                _note = value;
                var newValue = NOTE;
                OnPropertyChanged("NOTE", oldValue, newValue);
            }
        }

    }
}
