/*
 * Holds one record of category, step, name, icon path, position, date, task, agent and delete-flag
 * values on top of AIS_OBJECT, with IsOld telling records by their category id. Every setter
 * returns early when the new value equals the stored one; otherwise it stores the value and
 * reports the property name with its old and new values through OnPropertyChanged.
 */
using System;
using TaltaRex.Models.BaseModels;

namespace TaltaRex.Models.TaskModels
{
    public class BlobForLoad : AIS_OBJECT
    {
        
        private int? _CAT_ID;
        public int? CAT_ID
        {
            get { return _CAT_ID; }
            // C# evaluates arguments left to right, so the second argument reads the old value
            // before the assignment in the third stores the new one. The lifted == on int? treats
            // null and null as equal, so assigning null over null raises nothing.
            set { if (CAT_ID == value) return; OnPropertyChanged(nameof(CAT_ID), _CAT_ID, _CAT_ID = value); }
        }

        private string _CAT_NAME;
        public string CAT_NAME
        {
            get { return _CAT_NAME; }
            set { if (_CAT_NAME == value) return; OnPropertyChanged(nameof(CAT_NAME), _CAT_NAME, _CAT_NAME = value); }
        }


        private int? _CAT_ORDER;
        public int? CAT_ORDER
        {
            get { return _CAT_ORDER; }
            set { if (CAT_ORDER == value) return; OnPropertyChanged(nameof(CAT_ORDER), _CAT_ORDER, _CAT_ORDER = value); }
        }

        private int? _STEP_ID;
        public int? STEP_ID
        {
            get { return _STEP_ID; }
            set { if (STEP_ID == value) return; OnPropertyChanged(nameof(STEP_ID), _STEP_ID, _STEP_ID = value); }
        }

        private string _STEP_NAME;
        public string STEP_NAME
        {
            get { return _STEP_NAME; }
            set { if (_STEP_NAME == value) return; OnPropertyChanged(nameof(STEP_NAME), _STEP_NAME, _STEP_NAME = value); }
        }

        private string _NAME;
        public string NAME
        {
            get { return _NAME; }
            set { if (_NAME == value) return; OnPropertyChanged(nameof(NAME), _NAME, _NAME = value); }
        }

        private string _ICON_PATH;
        public string ICON_PATH
        {
            get { return _ICON_PATH; }
            set { if (_ICON_PATH == value) return; OnPropertyChanged(nameof(ICON_PATH), _ICON_PATH, _ICON_PATH = value); }
        }

        private int _EX;
        public int EX
        {
            get { return _EX; }
            // EX is a plain int that starts at 0, so assigning 0 to a fresh instance is skipped
            // and raises no change.
            set { if (_EX == value) return; OnPropertyChanged(nameof(EX), _EX, _EX = value); }
        }

        private double? _POS_LATITUDE;
        public double? POS_LATITUDE
        {
            get { return _POS_LATITUDE; }
            // NaN never equals itself, so assigning NaN over NaN still reaches OnPropertyChanged.
            set { if (POS_LATITUDE == value) return; OnPropertyChanged(nameof(POS_LATITUDE), _POS_LATITUDE, _POS_LATITUDE = value); }
        }

        private double? _POS_LONGITUDE;
        public double? POS_LONGITUDE
        {
            get { return _POS_LONGITUDE; }
            set { if (POS_LONGITUDE == value) return; OnPropertyChanged(nameof(POS_LONGITUDE), _POS_LONGITUDE, _POS_LONGITUDE = value); }
        }

        private DateTime _PHOTO_DATE;
        public DateTime PHOTO_DATE
        {
            get { return _PHOTO_DATE; }
            // DateTime equality compares ticks only, so a value that differs only in Kind counts
            // as unchanged and is not stored.
            set { if (PHOTO_DATE == value) return; OnPropertyChanged(nameof(PHOTO_DATE), _PHOTO_DATE, _PHOTO_DATE = value); }
        }

        private int? _TASK_ID;
        public int? TASK_ID
        {
            get { return _TASK_ID; }
            set { if (TASK_ID == value) return; OnPropertyChanged(nameof(TASK_ID), _TASK_ID, _TASK_ID = value); }
        }

        private int? _AGENT_ID;
        public int? AGENT_ID
        {
            get { return _AGENT_ID; }
            set { if (AGENT_ID == value) return; OnPropertyChanged(nameof(AGENT_ID), _AGENT_ID, _AGENT_ID = value); }
        }

        private int? _CAN_DELETE;
        public int? CAN_DELETE
        {
            get { return _CAN_DELETE; }
            set { if (CAN_DELETE == value) return; OnPropertyChanged(nameof(CAN_DELETE), _CAN_DELETE, _CAN_DELETE = value); }
        }

        /// <summary>
        /// True for a null or zero category id; for example, CAT_ID 5 gives false and CAT_ID 0
        /// gives true.
        /// </summary>
        public bool IsOld()
        {
            return CAT_ID == null || CAT_ID == 0;
        }

    }
}
