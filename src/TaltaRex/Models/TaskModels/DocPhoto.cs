/*
 * Holds one photo taken for a document task, with a notice carrying the old and new value for each
 * change through OnPropertyChanged. Three ids, TaskID, CatID and StepID, are each resolved on
 * first read into a cached object. The task comes from the service's task lists, the category from
 * that task's scenario, and the step from that category's steps. Setting an id drops caches that
 * no longer match it and raises notices for the objects that depend on it. Setting an object
 * writes its id back. JSON carries the ids, image bytes, names, position, date and sent flag, but
 * not the resolved objects.
 */
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using System;
using System.IO;
using System.Linq;
using Plugin.Geolocator.Abstractions;
using FreshMvvm;

namespace TaltaRex.Models.TaskModels
{
    public class DocPhoto : AIS_OBJECT
    {
        private int _stepNum;
        private string _stepName;
        private int? _stepId;
        /// <summary>
        /// The three cached objects are left out of JSON. Null means either not read yet or not
        /// found, so a lookup that found nothing runs again on every read.
        /// </summary>
        [JsonIgnore]
        private Step _step;
        private int? _catId;
        [JsonIgnore]
        private Cat _cat;
        private string _taskId;
        [JsonIgnore]
        private DocTask _task;
        /// <summary>
        /// A null or zero-length array here is what IsEmpty reports as empty.
        /// </summary>
        private byte[] _resizedBytes;
        private byte[] _thumbBytes;
        /// <summary>
        /// This stream is not serialized, so it exists only for the life of this instance.
        /// </summary>
        private MemoryStream _sourceStream;
        private string _tmpName;

        public override string ToString()
        {
            // StepNum 3 and StepName "Roof" give "(3) Roof"; a null name gives "(3) ".
            return $"({StepNum}) {StepName}";
        }

        public int StepNum
        {
            get => _stepNum;
            set
            {
                if (_stepNum == value)
                    return;
                var oldVal = StepNum;
                _stepNum = value;
                var newVal = StepNum;
                OnPropertyChanged(nameof(StepNum), oldVal, newVal);
            }
        }

        public string StepName
        {
            get => _stepName;
            set
            {
                // The comparison ignores case, so changing "roof" to "Roof" raises no notice and
                // keeps the old spelling.
                if (string.Equals(_stepName, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                var oldVal = StepName;
                _stepName = value;
                var newVal = StepName;
                OnPropertyChanged(nameof(StepName), oldVal, newVal);
            }
        }

        public int? StepID
        {
            get => _stepId;
            set
            {
                if (Equals(StepID, value))
                    return;
                var oldStepId = StepID;
                // Step is read before and after the id changes so that bindings get a Step notice
                // as well as a StepID notice. A cached step of another id is dropped, so the
                // second read looks the new id up.
                var oldStep = Step;
                _stepId = value;
                if (_step?.ID != value)
                    _step = null;
                var newStep = Step;
                OnPropertyChanged(nameof(Step), oldStep, newStep);
                var newStepId = StepID;
                OnPropertyChanged(nameof(StepID), oldStepId, newStepId);
            }
        }

        [JsonIgnore]
        public Step Step
        {
            get
            {
                if (_step != null)
                    return _step;
                // The cached step is looked up only while _step is null. Once a step is found it
                // stays cached until StepID, CatID or TaskID changes to another one.
                _step = Cat?.Steps?.FirstOrDefault(s => s.ID == StepID);
                return _step;
            }
            set
            {
                if (Equals(_step, value))
                    return;
                var oldVal = Step;
                _step = value;
                var newVal = Step;

                OnPropertyChanged(nameof(Step), oldVal, newVal);
                // When null is assigned, the getter above has already looked the step up again by
                // StepID, so the new-value notice may carry a found step. StepNum and StepName are
                // copied only when the assigned step's id differs from StepID, so assigning a step
                // with the same id leaves them as they were.
                if (_step == null || StepID == _step.ID)
                    return;
                // StepID's setter keeps the assigned step, because its id is the new id; its Step
                // reads hit the cache and do not look the step up again.
                StepID = _step.ID;
                StepNum = _step.ORDER_NUM;
                StepName = _step.NAME;
            }
        }

        public int? CatID
        {
            get => _catId;
            set
            {
                if (Equals(CatID, value))
                    return;
                var oldCatId = CatID;
                var oldStep = Step;
                var oldCat = Cat;
                _catId = value;
                // The cached category of another id, and the step of the old category, are dropped.
                if (_cat?.ID != value)
                    _cat = null;
                _step = null;
                // These reads resolve through the new category, so the notices go out in the order
                // Cat, Step, then CatID.
                var newCat = Cat;
                OnPropertyChanged(nameof(Cat), oldCat, newCat);
                var newStep = Step;
                OnPropertyChanged(nameof(Step), oldStep, newStep);
                var newCatId = CatID;
                OnPropertyChanged(nameof(CatID), oldCatId, newCatId);
            }
        }

        [JsonIgnore]
        public Cat Cat
        {
            get
            {
                if (_cat != null)
                    return _cat;
                _cat = Task?.SCENARIO?.Cats?.FirstOrDefault(cat => cat.ID == CatID);
                return _cat;
            }
            set
            {
                if (Equals(_cat, value))
                    return;
                var oldCat = Cat;
                var oldStep = Step;
                // The cached step is kept here, so the new-value Step notice shows the old
                // category's step. When the id differs, the CatID setter below drops that step and
                // raises its own notices.
                _cat = value;
                var newStep = Step;
                OnPropertyChanged(nameof(Step), oldStep, newStep);
                var newCat = Cat;
                OnPropertyChanged(nameof(Cat), oldCat, newCat);
                if (_cat == null)
                    return;
                if (CatID != _cat.ID)
                    CatID = _cat.ID;
            }
        }

        public string TaskID
        {
            get => _taskId;
            set
            {
                // The lookup in Task compares ids with ==, which is case-sensitive, so this check
                // is too.
                if (string.Equals(_taskId, value))
                    return;
                var oldTaskId = TaskID;
                var oldStep = Step;
                var oldCat = Cat;
                var oldTask = Task;
                _taskId = value;
                // The cached task of another id, and its category and step, are dropped.
                if (_task?.GetId() != value)
                {
                    _task = null;
                    _cat = null;
                    _step = null;
                }
                // If the cached task already has the new id, its category and step stay cached and
                // these reads return them unchanged.
                var newTask = Task;
                OnPropertyChanged(nameof(Task), oldTask, newTask);
                var newCat = Cat;
                OnPropertyChanged(nameof(Cat), oldCat, newCat);
                var newStep = Step;
                OnPropertyChanged(nameof(Step), oldStep, newStep);
                var newTaskId = TaskID;
                OnPropertyChanged(nameof(TaskID), oldTaskId, newTaskId);
            }
        }

        [JsonIgnore]
        public DocTask Task
        {
            get
            {
                if (_task != null)
                    return _task;
                // The container is asked for the service on each read while no task is cached, so
                // a missing task costs two list fetches every time.
                var svc = FreshIOC.Container.Resolve<IAisService>();
                var taskList = svc.JustGetTaskList();
                // GetId is compared with ==, an ordinal, case-sensitive string match; the outgoing
                // list is searched only when the first list has no match or is null.
                _task = taskList?.FirstOrDefault(t => t.GetId() == TaskID);
                if (_task == null)
                {
                    taskList = svc.JustGetTaskListOut();
                    _task = taskList?.FirstOrDefault(t => t.GetId() == TaskID);
                }
                return _task;
            }
            set
            {
                if (Equals(_task, value))
                    return;
                // Reading Task, Step and Cat here may trigger service and scenario lookups when
                // their caches are empty.
                var oldTask = Task;
                var oldStep = Step;
                var oldCat = Cat;
                _task = value;
                // The category and step caches are not cleared, so these reads return whatever was
                // cached under the previous task.
                var newCat = Cat;
                OnPropertyChanged(nameof(Cat), oldCat, newCat);
                var newStep = Step;
                OnPropertyChanged(nameof(Step), oldStep, newStep);
                var newTask = Task;
                OnPropertyChanged(nameof(Task), oldTask, newTask);
                if (_task == null)
                    return;
                // The TaskID setter sees the assigned task's own id, so it keeps the cached
                // category and step rather than dropping them.
                if (TaskID != _task.GetId())
                    TaskID = _task.GetId();
            }
        }

        public byte[] ResizedBytes
        {
            get => _resizedBytes;
            set
            {
                // Equals on arrays compares references, so a new array with the same contents
                // still raises both notices.
                if (Equals(ResizedBytes, value))
                    return;
                var oldResizedBytes = ResizedBytes;
                var oldIsEmpty = IsEmpty;
                _resizedBytes = value;
                var newIsEmpty = IsEmpty;
                // IsEmpty is notified before ResizedBytes, and both notices go out even when
                // emptiness did not change.
                OnPropertyChanged(nameof(IsEmpty), oldIsEmpty, newIsEmpty);
                var newResizedBytes = ResizedBytes;
                OnPropertyChanged(nameof(ResizedBytes), oldResizedBytes, newResizedBytes);
            }
        }

        public byte[] ThumbBytes
        {
            get => _thumbBytes;
            set
            {
                if (Equals(ThumbBytes, value))
                    return;
                var oldVal = ThumbBytes;
                _thumbBytes = value;
                var newVal = ThumbBytes;
                OnPropertyChanged(nameof(ThumbBytes), oldVal, newVal);
            }
        }

        [JsonIgnore]
        public MemoryStream SourceStream
        {
            get => _sourceStream;
            set
            {
                if (Equals(_sourceStream, value))
                    return;
                var oldVal = SourceStream;
                _sourceStream = value;
                var newVal = SourceStream;
                OnPropertyChanged(nameof(SourceStream), oldVal, newVal);
            }
        }

        [JsonIgnore]
        public bool IsEmpty => ResizedBytes == null || ResizedBytes.Length == 0;

        public string tmp_name
        {
            get => _tmpName;
            set
            {
                // As with StepName, the comparison ignores case, so a name differing only in case
                // is not stored.
                if (string.Equals(_tmpName, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                var oldVal = tmp_name;
                _tmpName = value;
                var newVal = tmp_name;
                OnPropertyChanged(nameof(tmp_name), oldVal, newVal);
            }
        }

        /// <summary>
        /// These two flags are plain fields, so setting them raises no notice, and JSON skips them.
        /// </summary>
        private Position _position;
        [JsonIgnore]
        public bool IsPositionGetting;
        [JsonIgnore]
        public bool IsPositionGetted;

        public Position Position
        {
            get => _position;
            set
            {
                // Equals may compare references unless Position overrides it, so an equal-valued
                // new instance can still raise a notice.
                if (Equals(_position, value))
                    return;
                var oldVal = Position;
                _position = value;
                var newVal = Position;
                OnPropertyChanged(nameof(Position), oldVal, newVal);
            }
        }

        private DateTime _cREATE_DATE;

        public DateTime CREATE_DATE
        {
            get => _cREATE_DATE;
            set
            {
                // DateTime equality compares ticks and ignores Kind, so a value differing only in
                // Kind is not stored.
                if (_cREATE_DATE == value)
                    return;
                var oldVal = CREATE_DATE;
                _cREATE_DATE = value;
                var newVal = CREATE_DATE;
                OnPropertyChanged(nameof(CREATE_DATE), oldVal, newVal);
            }
        }

        /// <summary>
        /// Fixed values for view bindings: images fit within their bounds and start-aligned with
        /// expansion; both are kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public Aspect GetAspect => Aspect.AspectFit;

        [JsonIgnore]
        public LayoutOptions GetLayoutOptions => LayoutOptions.StartAndExpand;

        /// <summary>
        /// IsLoaded and BlobId are plain fields with no notice, and JSON skips them.
        /// </summary>
        [JsonIgnore]
        public bool IsLoaded;

        [JsonIgnore]
        public int? BlobId;

        private bool _isSended;

        /// <summary>
        /// Unlike the other flags, this one is serialized and raises a notice when it changes.
        /// </summary>
        public bool IsSended
        {
            get => _isSended;
            set
            {
                if (_isSended == value)
                    return;
                var oldVal = IsSended;
                _isSended = value;
                var newVal = IsSended;
                OnPropertyChanged(nameof(IsSended), oldVal, newVal);
            }
        }
    }
}
