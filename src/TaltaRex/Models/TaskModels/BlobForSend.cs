/*
 * Builds a record from a DocPhoto and its DocTask: a path label, the byte sizes of the resized
 * image and thumbnail, position, creation date, and step and task ids. Every setter skips
 * unchanged values and otherwise reports old and new values through OnPropertyChanged. The source
 * photo is kept in a field that JSON output leaves out.
 */
using System;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;

namespace TaltaRex.Models.TaskModels
{
    public class BlobForSend : AIS_OBJECT
    {
       
        private string _PATH;
        public string PATH
        {
            get { return _PATH; }
            set { if (_PATH == value) return; OnPropertyChanged(nameof(PATH), _PATH, _PATH = value); }
        }

        private long _SIMG;
        public long SIMG
        {
            get { return _SIMG; }
            set { if (_SIMG == value) return; OnPropertyChanged(nameof(SIMG), _SIMG, _SIMG = value); }
        }

        private long _STHUMB;
        public long STHUMB
        {
            get { return _STHUMB; }
            set { if (_STHUMB == value) return; OnPropertyChanged(nameof(STHUMB), _STHUMB, _STHUMB = value); }
        }

        private double _POS_LAT;
        public double POS_LAT
        {
            get { return _POS_LAT; }
            set { if (_POS_LAT == value) return; OnPropertyChanged(nameof(POS_LAT), _POS_LAT, _POS_LAT = value); }
        }

        private double _POS_LON;
        public double POS_LON
        {
            get { return _POS_LON; }
            set { if (_POS_LON == value) return; OnPropertyChanged(nameof(POS_LON), _POS_LON, _POS_LON = value); }
        }

        private DateTime _CREATE_DATE;
        public DateTime CREATE_DATE
        {
            get { return _CREATE_DATE; }
            set { if (_CREATE_DATE == value) return; OnPropertyChanged(nameof(CREATE_DATE), _CREATE_DATE, _CREATE_DATE = value); }
        }

        private int _STEPID;
        public int STEPID
        {
            get { return _STEPID; }
            set { if (_STEPID == value) return; OnPropertyChanged(nameof(STEPID), _STEPID, _STEPID = value); }
        }

        private int _TASKID;
        public int TASKID
        {
            get { return _TASKID; }
            set { if (_TASKID == value) return; OnPropertyChanged(nameof(TASKID), _TASKID, _TASKID = value); }
        }

        /// <summary>
        /// Newtonsoft serializes public fields by default, so this attribute keeps the photo
        /// reference out of the serialized record.
        /// </summary>
        [JsonIgnore]
        public DocPhoto Photo;

        /// <summary>
        /// Leaves every property at its default and Photo null.
        /// </summary>
        public BlobForSend()
        {
        }

        /// <summary>
        /// Both arguments and foto.ResizedBytes must be non-null, since each is dereferenced
        /// without a check.
        /// </summary>
        public BlobForSend(DocPhoto foto, DocTask task)
        {
            Photo = foto;
            // The signature check runs first, so a photo that is both the task's SignaturePhoto
            // and its ClnPhoto gets "Sign". Any other photo uses its tmp_name.
            PATH = foto == task.SignaturePhoto ? "Sign" : foto == task.ClnPhoto ? "Cln" : foto.tmp_name;
            SIMG = foto.ResizedBytes.Length;
            if (foto.ThumbBytes != null && foto.ThumbBytes.Length > 0)
                STHUMB = foto.ThumbBytes.Length;
            else
                STHUMB = 0;
            POS_LAT = 0;
            POS_LON = 0;
            if (foto.Position != null)
            {
                POS_LAT = foto.Position.Latitude;
                POS_LON = foto.Position.Longitude;
            }
            CREATE_DATE = foto.CREATE_DATE;
            // STEPID is set only when the photo has a step whose ID has a value. Otherwise it
            // stays 0, as does TASKID when task.ID is null.
            if (foto.Step is
                {
                    ID: not null
                })
                STEPID = foto.Step.ID.Value;
            if (task.ID != null)
                TASKID = task.ID.Value;
        }
    }
}
