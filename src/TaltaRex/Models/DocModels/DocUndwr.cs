/*
 * An AIS_OBJECT carrying a note, a nullable weight and a state string. Each setter returns early
 * when the value is unchanged. Otherwise it stores the value and reports the old and new values
 * through OnPropertyChanged.
 */
using System;
using TaltaRex.Models.BaseModels;

namespace TaltaRex.Models.DocModels
{
    public class DocUndwr : AIS_OBJECT
    {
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

        private int? _weight;
        public int? WEIGHT
        {
            get { return _weight; }
            set
            {
                // The static Equals boxes both nullable ints. Null against null counts as equal,
                // and null against 0 does not, so clearing a weight of 0 raises a change.
                if (Equals(WEIGHT, value))
                    return;
                var oldValue = WEIGHT;
                _weight = value;
                var newValue = WEIGHT;
                OnPropertyChanged("WEIGHT", oldValue, newValue);
            }
        }


        private string _state;

        public string STATE
        {
            get { return _state; }
            set
            {
                // The ordinal comparison treats "Open" and "open" as different states, so
                // switching case raises a change.
                if (String.Equals(_state, value, StringComparison.Ordinal))
                    return;
                var oldValue = STATE;
                _state = value;
                var newValue = STATE;
                OnPropertyChanged("STATE", oldValue, newValue);
            }
        }

    }
}
