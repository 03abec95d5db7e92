/*
 * A Scenario links a DocTask to a product and holds that product's ordered list of photo
 * categories (Cat). The constructor creates an empty Cats collection. FillTestCatList appends a
 * fixed set of categories chosen by PRODUCT_ID. SetCatsScenario then points every category back at
 * this scenario. Neither the Cats setter nor the fill sets that back-reference, so SetCatsScenario
 * must run after either one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;

namespace TaltaRex.Models.TaskModels
{
    public class Scenario : AIS_OBJECT
    {
        private DocTask _task;

        /// <summary>
        /// Ссылка на документ
        /// </summary>
        [JsonIgnore]
        public DocTask Task
        {
            get { return _task; }
            set
            {
                // object.Equals compares by reference unless DocTask overrides Equals. Reassigning
                // the same instance therefore does nothing.
                if (Equals(_task, value)) return;
                var oldValue = Task;
                _task = value;
                var newValue = Task;
                OnPropertyChanged("Task", oldValue, newValue);
            }
        }

        private string _PRODUCT_ID;

        public string PRODUCT_ID
        {
            get { return _PRODUCT_ID; }
            set
            {
                // The product code is compared ordinally. FillTestCatList also matches it
                // case-sensitively against "k" and "d".
                if (String.Equals(_PRODUCT_ID, value, StringComparison.Ordinal))
                    return;
                var oldValue = PRODUCT_ID;
                _PRODUCT_ID = value;
                var newValue = PRODUCT_ID;
                OnPropertyChanged("PRODUCT_ID", oldValue, newValue);
            }
        }

        private string _PRODUCT_NAME;

        /// <summary>
        /// Название продукта
        /// </summary>
        public string PRODUCT_NAME
        {
            get { return _PRODUCT_NAME; }
            set
            {
                if (String.Equals(_PRODUCT_NAME, value, StringComparison.Ordinal))
                    return;
                var oldValue = PRODUCT_NAME;
                _PRODUCT_NAME = value;
                var newValue = PRODUCT_NAME;
                OnPropertyChanged("PRODUCT_NAME", oldValue, newValue);
            }
        }

        private string _ICON_PATH;

        public string ICON_PATH
        {
            get { return _ICON_PATH; }
            set
            {
                if (String.Equals(_ICON_PATH, value, StringComparison.Ordinal))
                    return;
                var oldValue = ICON_PATH;
                _ICON_PATH = value;
                var newValue = ICON_PATH;
                OnPropertyChanged("ICON_PATH", oldValue, newValue);
            }
        }

        private string _AKT_REPORT_CODE;

        public string AKT_REPORT_CODE
        {
            get { return _AKT_REPORT_CODE; }
            set
            {
                if (String.Equals(_AKT_REPORT_CODE, value, StringComparison.Ordinal))
                    return;
                var oldValue = AKT_REPORT_CODE;
                _AKT_REPORT_CODE = value;
                var newValue = AKT_REPORT_CODE;
                OnPropertyChanged("AKT_REPORT_CODE", oldValue, newValue);
            }
        }

        private ObservableCollection<Cat> _Cats;

        public ObservableCollection<Cat> Cats
        {
            get { return _Cats; }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check. A
                // new collection with identical items still counts as a change, and so does
                // setting null.
                if (Equals(Cats, value)) return;
                var oldValue = Cats;
                _Cats = value;
                var newValue = Cats;
                OnPropertyChanged("Cats", oldValue, newValue);
            }
        }


        /// <summary>
        /// Writes this scenario into each category's Scenario property. Call it after Cats is
        /// replaced or filled. Calling it again is harmless, because it only reassigns the same
        /// reference.
        /// </summary>
        public void SetCatsScenario()
        {
            // A null collection is skipped rather than throwing, since the setter accepts null.
            if (Cats == null)
                return;
            if (!Cats.Any())
                return;
            foreach (var cat in Cats)
            {
                cat.Scenario = this;
            }
        }


        /// <summary>
        /// Appends categories without clearing Cats first, so a second call duplicates them.
        /// Product "k" gets IDs 1, 2, 3, 4, 5. Product "d" gets 1, 4, 5. Any other code, or null,
        /// gets only 4 and 5. If Cats has been set to null, Add throws.
        /// </summary>
        public void FillTestCatList()
        {
            if (PRODUCT_ID == "k")
            {
                Cats.Add(new Cat { ID = 1, NAME = "Автомобиль", ORDER_NUM = 1, ICON_PATH = "md-directions-car" });
                Cats.Add(new Cat { ID = 2, NAME = "Доп. оборудование", ORDER_NUM = 2, ICON_PATH = "fa-cog" });
                Cats.Add(new Cat { ID = 3, NAME = "Повреждения", ORDER_NUM = 3, ICON_PATH = "md-gavel" });
            }
            else if (PRODUCT_ID == "d")
            {
                Cats.Add(new Cat { ID = 1, NAME = "Домовладение", ORDER_NUM = 1, ICON_PATH = "fa-home" });
            }
            // These two categories are added for every product, whatever the earlier branch did.
            Cats.Add(new Cat { ID = 4, NAME = "Документы", ORDER_NUM = 4, ICON_PATH = "fa-file-text" });
            Cats.Add(new Cat { ID = 5, NAME = "Разное", ORDER_NUM = 5, ICON_PATH = "md-collections" });
        }

        /// <summary>
        /// The collection is assigned through the setter, so OnPropertyChanged is called with null
        /// as the old value. Cats starts empty, never null, and FillTestCatList can add to it
        /// straight away.
        /// </summary>
        public Scenario()
        {
            Cats = new ObservableCollection<Cat>();
        }
    }
}
