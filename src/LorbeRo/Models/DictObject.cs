using System;
using TaltaRex.Models.BaseModels;

namespace LorbeRo.Models
{
    /// <summary>
    /// Entry of a server dictionary (DT_DCT_*). VISIBILITY lists, comma separated, the step tags
    /// whose photos the entry asks for.
    /// </summary>
    public class DictObject : AIS_NAME_NOTE
    {
        private string _visibility;

        public string VISIBILITY
        {
            get { return _visibility; }
            set
            {
                if (String.Equals(_visibility, value, StringComparison.Ordinal))
                    return;
                var oldValue = VISIBILITY;
                _visibility = value;
                var newValue = VISIBILITY;
                OnPropertyChanged("VISIBILITY", oldValue, newValue);
            }
        }
    }
}
