using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaltaRex.Models.BaseModels;
using FreshMvvm;
using Newtonsoft.Json;
using PropertyChanged;
using LorbeRo.Models.ChatModels;

namespace TaltaRex.Models.TaskModels
{
    /// <summary>
    /// Задание: incoming (In) from an application, with its document, or outgoing (Out) from the
    /// agent to an operator, with its parameters and chat. ID is the server's id; a task made on
    /// the phone has none until it is created on the server.
    /// </summary>
    public class DocTask : AIS_OBJECT
    {
        /// <summary>
        /// Cache key part, fixed on the first GetId and kept with the task, so a task that gets its
        /// server id later stays under the key its photos were stored with.
        /// </summary>
        [JsonProperty("CACHE_ID")]
        private string _cacheId;

        private DocInfo _DOC;
        public DocInfo DOC
        {
            get { return _DOC; }
            set { if (Equals(_DOC, value)) return; OnPropertyChanged(nameof(DOC), _DOC, _DOC = value); }
        }

        private Scenario _SCENARIO;
        public Scenario SCENARIO
        {
            get { return _SCENARIO; }
            set { if (Equals(_SCENARIO, value)) return; OnPropertyChanged(nameof(SCENARIO), _SCENARIO, _SCENARIO = value); }
        }

        private string _NOTE;
        public string NOTE
        {
            get { return _NOTE; }
            set { if (_NOTE == value) return; OnPropertyChanged(nameof(NOTE), _NOTE, _NOTE = value); }
        }

        private DateTime _CREATE_DATE;
        public DateTime CREATE_DATE
        {
            get { return _CREATE_DATE; }
            set { if (_CREATE_DATE == value) return; OnPropertyChanged(nameof(CREATE_DATE), _CREATE_DATE, _CREATE_DATE = value); }
        }

        private DateTime _EstimatedEndTime;
        public DateTime EstimatedEndTime
        {
            get { return _EstimatedEndTime; }
            set { if (_EstimatedEndTime == value) return; OnPropertyChanged(nameof(EstimatedEndTime), _EstimatedEndTime, _EstimatedEndTime = value); }
        }

        private TaskDirection _Direction;
        [JsonProperty("DIRECTION")]
        public TaskDirection Direction
        {
            get { return _Direction; }
            set { if (_Direction == value) return; OnPropertyChanged(nameof(Direction), _Direction, _Direction = value); }
        }

        private DocTaskState _State;
        [JsonProperty("STATE")]
        public DocTaskState State
        {
            get { return _State; }
            set
            {
                if (_State == value) return;
                OnPropertyChanged(nameof(State), _State, _State = value);
                OnPropertyChanged(nameof(IsNew));
                OnPropertyChanged(nameof(IsExpired));
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        private int? _LastStateLogId;
        /// <summary>
        /// Id of the last state-log entry applied to the task.
        /// </summary>
        [JsonProperty("LAST_STATELOG_ID")]
        public int? LastStateLogId
        {
            get { return _LastStateLogId; }
            set { if (_LastStateLogId == value) return; OnPropertyChanged(nameof(LastStateLogId), _LastStateLogId, _LastStateLogId = value); }
        }

        private string _OPERATOR_NAME;
        public string OPERATOR_NAME
        {
            get { return _OPERATOR_NAME; }
            set
            {
                if (_OPERATOR_NAME == value) return;
                OnPropertyChanged(nameof(OPERATOR_NAME), _OPERATOR_NAME, _OPERATOR_NAME = value);
                OnPropertyChanged(nameof(HasOperator));
            }
        }

        private string _OPERATOR_PHONE;
        public string OPERATOR_PHONE
        {
            get { return _OPERATOR_PHONE; }
            set { if (_OPERATOR_PHONE == value) return; OnPropertyChanged(nameof(OPERATOR_PHONE), _OPERATOR_PHONE, _OPERATOR_PHONE = value); }
        }

        private PlcParams _PlcParams;
        public PlcParams PlcParams
        {
            get { return _PlcParams; }
            set { if (Equals(_PlcParams, value)) return; OnPropertyChanged(nameof(PlcParams), _PlcParams, _PlcParams = value); }
        }

        private DocPhoto _SignaturePhoto;
        public DocPhoto SignaturePhoto
        {
            get { return _SignaturePhoto; }
            set
            {
                if (Equals(_SignaturePhoto, value)) return;
                OnPropertyChanged(nameof(SignaturePhoto), _SignaturePhoto, _SignaturePhoto = value);
                OnPropertyChanged(nameof(IsSignExists));
            }
        }

        private DocPhoto _ClnPhoto;
        public DocPhoto ClnPhoto
        {
            get { return _ClnPhoto; }
            set
            {
                if (Equals(_ClnPhoto, value)) return;
                OnPropertyChanged(nameof(ClnPhoto), _ClnPhoto, _ClnPhoto = value);
                OnPropertyChanged(nameof(IsClnExists));
            }
        }

        private bool _IsFromQr;
        public bool IsFromQr
        {
            get { return _IsFromQr; }
            set { if (_IsFromQr == value) return; OnPropertyChanged(nameof(IsFromQr), _IsFromQr, _IsFromQr = value); }
        }

        /// <summary>
        /// Chat of an outgoing task. Not stored with the task: the messages come with the agent
        /// updates and are cached one by one.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ChatMessage> Messages { get; set; }

        [JsonIgnore]
        public Action DoAfterSetSign { get; set; }

        /// <summary>
        /// Known to the server: it has the server's id (0 means the creation failed).
        /// </summary>
        [JsonIgnore]
        public bool IsReal => ID > 0;

        [JsonIgnore]
        public bool IsNew => State == DocTaskState.New;

        [JsonIgnore]
        public bool IsExpired => State == DocTaskState.Expired;

        /// <summary>
        /// The login's TASK_CAN_PROCESS_EXPIRED. It and CanEdit read the login through the IoC
        /// container, so the woven setters must not read them (DoNotNotify).
        /// </summary>
        [JsonIgnore, DoNotNotify]
        public bool CanProcessExpired => FreshIOC.Container.Resolve<IAisService>().GetLoginResult()?.receiveInfo?.CanProcessExpired == true;

        /// <summary>
        /// An outgoing task is edited until it is sent. An incoming one until it is sent or closed;
        /// an expired one only when the login allows to process expired tasks.
        /// </summary>
        [JsonIgnore, DoNotNotify]
        public bool CanEdit
        {
            get
            {
                if (Direction == TaskDirection.Out) return IsNew;
                if (IsExpired) return CanProcessExpired;
                return State == DocTaskState.New || State == DocTaskState.Progress || State == DocTaskState.Ready || State == DocTaskState.Saved;
            }
        }

        [JsonIgnore]
        public bool IsSignExists => SignaturePhoto != null && !SignaturePhoto.IsEmpty;

        [JsonIgnore]
        public bool IsClnExists => ClnPhoto != null && !ClnPhoto.IsEmpty;

        [JsonIgnore]
        public bool HasOperator => !string.IsNullOrEmpty(OPERATOR_NAME);

        /// <summary>
        /// Only an outgoing task known to the server has a chat with the operator.
        /// </summary>
        [JsonIgnore]
        public bool ShowChat => Direction == TaskDirection.Out && IsReal;

        [JsonIgnore]
        public int UnreadedMessagesCount => Messages?.Count(message => !message.MessageIsViewed) ?? 0;

        public DocTask()
        {
            CREATE_DATE = DateTime.Now;
            DOC = new DocInfo();
            SCENARIO = new Scenario();
            PlcParams = new PlcParams();
            Messages = new ObservableCollection<ChatMessage>();
        }

        /// <summary>
        /// The task's cache key, e.g. "taskin_42" or "taskout_new637...": "taskin_"/"taskout_" by
        /// direction, then the server id, or for a task made on the phone its creation time.
        /// </summary>
        public string GetId()
        {
            if (_cacheId == null)
                _cacheId = IsReal ? ID.ToString() : "new" + CREATE_DATE.Ticks;
            return (Direction == TaskDirection.In ? "taskin_" : "taskout_") + _cacheId;
        }

        /// <summary>
        /// Step photos of the scenario's categories that have a date, which their cache keys are
        /// made of.
        /// </summary>
        public IEnumerable<DocPhoto> GetPhotosWithDate()
        {
            return SCENARIO.Cats.SelectMany(cat => cat.Photos).Where(photo => photo.CREATE_DATE != DateTime.MinValue);
        }

        /// <summary>
        /// Signature, client photo and step photos that have a picture and are not sent yet.
        /// </summary>
        public List<BlobForSend> GetBlobsForSend()
        {
            var photos = new List<DocPhoto> { SignaturePhoto, ClnPhoto };
            photos.AddRange(SCENARIO.Cats.SelectMany(cat => cat.Photos));
            return photos.Where(photo => photo != null && !photo.IsEmpty && !photo.IsSended)
                .Select(photo => new BlobForSend(photo, this))
                .ToList();
        }

        /// <summary>
        /// Restores what JSON leaves out: the empty signature and client photo of a server row and
        /// the back references of document, scenario, categories, steps and photos.
        /// </summary>
        public void DoAfterDeserialize(bool fillFakePhotos)
        {
            if (SignaturePhoto == null) SignaturePhoto = new DocPhoto();
            if (ClnPhoto == null) ClnPhoto = new DocPhoto();
            if (PlcParams == null) PlcParams = new PlcParams();
            if (SCENARIO == null) SCENARIO = new Scenario();
            if (DOC != null) DOC.Task = this;
            SCENARIO.Task = this;
            SCENARIO.SetCatsScenario();
            foreach (var cat in SCENARIO.Cats)
            {
                cat.Task = this;
                cat.SetProps();
                foreach (var photo in cat.Photos)
                {
                    photo.Task = this;
                }
            }
            if (fillFakePhotos) FillFakePhotosByCatAndSteps();
        }

        /// <summary>
        /// Gives every category without photos one empty photo per step. An outgoing task without
        /// categories first gets one with the login's steps.
        /// </summary>
        public void FillFakePhotosByCatAndSteps()
        {
            if (Direction == TaskDirection.Out && !SCENARIO.Cats.Any())
            {
                var cat = new Cat { Task = this, Scenario = SCENARIO };
                var steps = FreshIOC.Container.Resolve<IAisService>().GetLoginResult()?.receiveInfo?.Steps;
                foreach (var step in steps ?? new List<Step>())
                {
                    cat.Steps.Add(step);
                }
                SCENARIO.Cats.Add(cat);
            }
            foreach (var cat in SCENARIO.Cats.Where(cat => !cat.Photos.Any()))
            {
                cat.Task = this;
                cat.FillFakePhotosBySteps();
            }
        }

        /// <summary>
        /// After a successful send an incoming task is done and an outgoing one waits in the
        /// operators' queue.
        /// </summary>
        public void SetSended()
        {
            State = Direction == TaskDirection.Out ? DocTaskState.InQueue : DocTaskState.Done;
        }
    }
}
