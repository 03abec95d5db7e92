/*
 * A Step is one entry in a document's list of photo steps. It holds a Cat reference, a name, an
 * order number, numeric ids and a visibility string. Every setter skips an equal value and
 * otherwise reports the old and new values through OnPropertyChanged. ToString combines order and
 * name for display.
 */
using System;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;

namespace TaltaRex.Models.TaskModels
{
    /// <summary>
    /// Шаг в документе.
    /// </summary>
    public class Step : AIS_OBJECT
    {
        private Cat _cat;

        /// <summary>
        /// Категория фотографии
        /// </summary>
        [JsonIgnore]
        public Cat Cat
        {
            get { return _cat; }
            set
            {
                // This is a reference comparison unless Cat overrides Equals. The property is also
                // excluded from Json.NET output, so serialized steps carry only CATID.
                if (Equals(_cat, value)) return;
                var oldValue = Cat;
                _cat = value;
                var newValue = Cat;
                OnPropertyChanged("Cat", oldValue, newValue);
            }
        }

        private string _name;

        public string NAME
        {
            get { return _name; }
            set
            {
                if (String.Equals(_name, value, StringComparison.Ordinal))
                    return;
                var oldValue = NAME;
                _name = value;
                var newValue = NAME;
                OnPropertyChanged("NAME", oldValue, newValue);
            }
        }

        /// <summary>
        /// The int fields default to 0 until set, so an unset step sorts with ORDER_NUM 0.
        /// </summary>
        private int _orderNum;

        public int ORDER_NUM
        {
            get { return _orderNum; }
            set
            {
                if (_orderNum == value)
                    return;
                var oldValue = ORDER_NUM;
                _orderNum = value;
                var newValue = ORDER_NUM;
                OnPropertyChanged("ORDER_NUM", oldValue, newValue);
            }
        }

        private int _catid;

        /// <summary>
        /// This class does not keep CATID in step with the Cat reference. Setting one leaves the
        /// other unchanged.
        /// </summary>
        public int CATID
        {
            get { return _catid; }
            set
            {
                // Value types are compared directly. Assigning the same id again raises no
                // notification.
                if (_catid == value)
                    return;
                var oldValue = CATID;
                _catid = value;
                var newValue = CATID;
                OnPropertyChanged("CATID", oldValue, newValue);
            }
        }

        private int _eqTypeId;

        public int EQTYPE_ID
        {
            get { return _eqTypeId; }
            set
            {
                if (_eqTypeId == value)
                    return;
                var oldValue = EQTYPE_ID;
                _eqTypeId = value;
                var newValue = EQTYPE_ID;
                OnPropertyChanged("EQTYPE_ID", oldValue, newValue);
            }
        }

        private int _dmgPartId;

        public int DMGPART_ID
        {
            get { return _dmgPartId; }
            set
            {
                if (_dmgPartId == value)
                    return;
                var oldValue = DMGPART_ID;
                _dmgPartId = value;
                var newValue = DMGPART_ID;
                OnPropertyChanged("DMGPART_ID", oldValue, newValue);
            }
        }

        private string _visibility;

        public string VISIBILITY
        {
            get { return _visibility; }
            set
            {
                // The comparison is ordinal and case-sensitive, and null equals null. The class
                // itself gives the value no meaning.
                if (String.Equals(_visibility, value, StringComparison.Ordinal))
                    return;
                var oldValue = VISIBILITY;
                _visibility = value;
                var newValue = VISIBILITY;
                OnPropertyChanged("VISIBILITY", oldValue, newValue);
            }
        }

        /// <summary>
        /// ORDER_NUM 3 with NAME "Капот" gives "(3) Капот". A null NAME gives "(3) " with a
        /// trailing space.
        /// </summary>
        public override string ToString()
        {
            return $"({ORDER_NUM}) {NAME}";
        }
    }
}
