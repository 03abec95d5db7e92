/*
 * Models one category of a document task: an ordered set of steps and a set of photos, with change
 * notifications (old and new value) raised through the base class's OnPropertyChanged. The flags
 * IsAny, IsDict, IsPreset, HasTask, HasRealPhotos, IsAnyAndHasRealPhotos and CannotContinue are
 * computed from TYPEID, Photos and Task. So the setters of those inputs read each flag before
 * assigning and notify it afterwards. Steps and Photos are serialized to JSON while Scenario, Task
 * and the flags are not, so SetProps relinks steps and photos back to this category and photos to
 * their steps. Photos enter through AddPhoto, either from a checklist (SetDictSteps) or as one
 * placeholder per step (FillFakePhotosBySteps).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;

namespace TaltaRex.Models.TaskModels
{
    public class Cat : AIS_OBJECT
    {
        private Scenario _scenario;
        private string _name;
        private string _icon_path;
        private int _typeId;
        private int _order_num;
        private ObservableCollection<Step> _steps;
        private ObservableCollection<DocPhoto> _photos;
        private DocTask _task;
        private int? _realPhotosCount;

        [JsonIgnore]
        public Scenario Scenario
        {
            get { return _scenario; }
            set
            {
                // Equals returns early so that assigning the same scenario raises no notification.
                if (Equals(_scenario, value)) return;
                var oldValue = Scenario;
                _scenario = value;
                var newValue = Scenario;
                OnPropertyChanged(nameof(Scenario), oldValue, newValue);
            }
        }

        /// <summary>
        /// With ORDER_NUM 2 and NAME "Exterior", this gives "(2) Exterior".
        /// </summary>
        public override string ToString() => $"({ORDER_NUM}) {NAME}";



        public string NAME
        {
            get { return _name; }
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a change
                // and notifies.
                if (String.Equals(_name, value, StringComparison.Ordinal)) return;
                var oldValue = NAME;
                _name = value;
                var newValue = NAME;
                OnPropertyChanged(nameof(NAME), oldValue, newValue);
            }
        }

        public string ICON_PATH
        {
            get { return _icon_path; }
            set
            {
                if (String.Equals(_icon_path, value, StringComparison.Ordinal)) return;
                var oldValue = ICON_PATH;
                _icon_path = value;
                var newValue = ICON_PATH;
                OnPropertyChanged(nameof(ICON_PATH), oldValue, newValue);
            }
        }
      

        public int TYPEID
        {
            get => _typeId;
            set
            {
                if (_typeId == value) return;
                var oldValue = TYPEID;
                // The flags are read from the field, so reading them before the assignment gives
                // old values and reading them after gives new ones. For example, TYPEID going from
                // 2 to 3 reports IsDict true to false and IsAny false to true.
                var oldIsAny = IsAny;
                var oldIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                var oldIsDict = IsDict;
                var oldIsPreset = IsPreset;
                _typeId = value;
                var newIsAny = IsAny;
                // Each flag is notified whether or not it changed, before TYPEID itself. Going
                // from 2 to 3, IsPreset is still reported as false to false.
                OnPropertyChanged(nameof(IsAny), oldIsAny, newIsAny);
                var newIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                OnPropertyChanged(nameof(IsAnyAndHasRealPhotos), oldIsAnyAndHasRealPhotos, newIsAnyAndHasRealPhotos);
                var newIsDict = IsDict;
                OnPropertyChanged(nameof(IsDict), oldIsDict, newIsDict);
                var newIsPreset = IsPreset;
                OnPropertyChanged(nameof(IsPreset), oldIsPreset, newIsPreset);
                var newValue = TYPEID;
                OnPropertyChanged(nameof(TYPEID), oldValue, newValue);
            }
        }

        public int ORDER_NUM
        {
            get { return _order_num; }
            set
            {
                if (_order_num == value) return;
                var oldValue = ORDER_NUM;
                _order_num = value;
                var newValue = ORDER_NUM;
                OnPropertyChanged(nameof(ORDER_NUM), oldValue, newValue);
            }
        }


        public ObservableCollection<Step> Steps
        {
            get { return _steps; }
            set
            {
                // Only replacing the whole collection passes through here; adding or removing
                // steps inside the existing collection does not.
                if (Equals(Steps, value)) return;
                var oldValue = Steps;
                _steps = value;
                var newValue = Steps;
                OnPropertyChanged(nameof(Steps), oldValue, newValue);
            }
        }
        public ObservableCollection<DocPhoto> Photos
        {
            get => _photos;
            set
            {
                if (Equals(Photos, value)) return;
                var oldValue = Photos;
                // Only swapping the collection notifies RealPhotosCount, HasRealPhotos and
                // IsAnyAndHasRealPhotos. Adding to or removing from the existing Photos raises
                // none of these.
                var oldRealPhotosCount = RealPhotosCount;
                var oldHasRealPhotos = HasRealPhotos;
                var oldIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                _photos = value;
                var newRealPhotosCount = RealPhotosCount;
                OnPropertyChanged(nameof(RealPhotosCount), oldRealPhotosCount, newRealPhotosCount);
                var newHasRealPhotos = HasRealPhotos;
                OnPropertyChanged(nameof(HasRealPhotos), oldHasRealPhotos, newHasRealPhotos);
                var newIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                OnPropertyChanged(nameof(IsAnyAndHasRealPhotos), oldIsAnyAndHasRealPhotos, newIsAnyAndHasRealPhotos);
                var newValue = Photos;
                OnPropertyChanged(nameof(Photos), oldValue, newValue);
            }
        }


        [JsonIgnore]
        public DocTask Task
        {
            get => _task;
            set
            {
                if (Equals(_task, value)) return;
                var oldValue = Task;
                // Task feeds HasTask, IsAnyAndHasRealPhotos and CannotContinue, so all three are
                // captured before the assignment and reported after it.
                var oldCannotContinue = CannotContinue;
                var oldIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                var oldHasTask = HasTask;
                _task = value;
                var newHasTask = HasTask;
                OnPropertyChanged(nameof(HasTask), oldHasTask, newHasTask);
                var newIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                OnPropertyChanged(nameof(IsAnyAndHasRealPhotos), oldIsAnyAndHasRealPhotos, newIsAnyAndHasRealPhotos);
                var newCannotContinue = CannotContinue;
                OnPropertyChanged(nameof(CannotContinue), oldCannotContinue, newCannotContinue);
                var newValue = Task;
                OnPropertyChanged(nameof(Task), oldValue, newValue);
            }
        }



        /// <summary>
        /// These three flags map TYPEID 1, 2 and 3. Any other value leaves all three false.
        /// </summary>
        [JsonIgnore]
        public bool IsAny => TYPEID == 3;

        [JsonIgnore]
        public bool IsDict => TYPEID == 2;

        [JsonIgnore]
        public bool IsPreset => TYPEID == 1;


        [JsonIgnore]
        public bool HasTask => Task != null;

        /// <summary>
        /// True only for type 3 with a task set and at least one non-empty photo.
        /// </summary>
        [JsonIgnore]
        public bool IsAnyAndHasRealPhotos => IsAny && HasRealPhotos && HasTask;

        /// <summary>
        /// HasTask is checked first, so Task is never dereferenced when it is null.
        /// </summary>
        [JsonIgnore]
        public bool CannotContinue => HasTask && Task.IsExpired && !Task.CanProcessExpired;



        [JsonIgnore]
        public int? RealPhotosCount
        {
            get
            {
                // Counts the photos whose IsEmpty is false. It yields null when Photos is null.
                return Photos?.Count(photo => !photo.IsEmpty);
            }
            set
            {
                if (Equals(RealPhotosCount, value)) return;
                var oldValue = RealPhotosCount;
                var oldIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                var oldHasRealPhotos = HasRealPhotos;
                _realPhotosCount = RealPhotosCount;
                var newHasRealPhotos = HasRealPhotos;
                OnPropertyChanged(nameof(HasRealPhotos), oldHasRealPhotos, newHasRealPhotos);
                var newIsAnyAndHasRealPhotos = IsAnyAndHasRealPhotos;
                OnPropertyChanged(nameof(IsAnyAndHasRealPhotos), oldIsAnyAndHasRealPhotos, newIsAnyAndHasRealPhotos);
                var newValue = RealPhotosCount;
                OnPropertyChanged(nameof(RealPhotosCount), oldValue, newValue);
            }
        }
        [JsonIgnore]
        public bool HasRealPhotos => RealPhotosCount > 0;

        public string GetCheckListCaption()
        {
            // Only dictionary categories have a checklist caption. ID 2 and ID 3 get fixed
            // prompts, and every other ID falls back to NAME.
            if (!IsDict) return null;
            switch (ID)
            {
                case 2:
                    return "Выберите доп. борудование: ";
                case 3:
                    return "Выберите поврежденный элемент: ";
                default:
                    return NAME;
            }
        }
        public Cat()
        {
            // Assigning through the setters means the collections start empty rather than null, so
            // AddPhoto and the link passes have a list to work on.
            Steps = new ObservableCollection<Step>();
            Photos = new ObservableCollection<DocPhoto>();
        }



        /// <summary>
        /// Runs the three linking passes. Each one skips when its collection is null or empty.
        /// </summary>
        public void SetProps()
        {
            SetStepsCat();
            SetPhotosCat();
            SetPhotosStep();
        }

        public void SetStepsCat()
        {
            if (Steps == null || !Steps.Any()) return;
            foreach (var step in Steps)
            {
                // Writes only on a reference mismatch, so an already linked step is not
                // reassigned.
                if (step.Cat != this)
                {
                    step.Cat = this;
                }
            }
        }
        public void SetPhotosCat()
        {
            if (Photos == null || !Photos.Any()) return;
            foreach (var photo in Photos)
            {
                if (photo.Cat != this)
                {
                    photo.Cat = this;
                }
            }
        }

        public void SetPhotosStep()
        {
            if (Photos == null || !Photos.Any()) return;
            foreach (var photo in Photos)
            {
                // Matches names case-insensitively under the current culture. With duplicate step
                // names the first wins. When nothing matches, photo.Step is set to null, and a
                // step whose NAME is null makes Equals throw.
                var search = Steps.FirstOrDefault(step => step.NAME.Equals(photo.StepName, StringComparison.CurrentCultureIgnoreCase));
                if (photo.Step != search)
                {
                    photo.Step = search;
                }
            }
        }
        public void AddPhoto(DocPhoto img, Step step)
        {
            // The photo takes this category's Task, and tmp_name takes the step's name, so step
            // must not be null. Photos.Add fires only the collection's own event, not the count
            // notifications.
            img.Task = Task;
            img.Cat = this;
            img.Step = step;
            img.tmp_name = step.NAME;
            Photos.Add(img);
        }
        public IEnumerable<DocPhoto> GetPhotosByStepName(string stepName)
        {
            // Case-insensitive match under the invariant culture. The query is lazy, so it
            // reflects Photos at the time it is enumerated.
            return Photos.Where(photo => photo.StepName.Equals(stepName, StringComparison.InvariantCultureIgnoreCase));
        }
        public void DeletePhotosByStepName(string stepName)
        {
            // Removes one matching photo per pass, searching again from the start each time, until
            // none match. This avoids changing Photos while a foreach is running over it.
            while (Photos.FirstOrDefault(photo => photo.StepName.Equals(stepName, StringComparison.CurrentCultureIgnoreCase)) != null)
            {
                Photos.Remove(Photos.FirstOrDefault(photo => photo.StepName.Equals(stepName, StringComparison.CurrentCultureIgnoreCase)));
            }
        }

        public void SetDictSteps(List<CheckItem> items)
        {
            if (!IsDict) return;
            foreach (var item in items)
            {
                // Each item must carry a Step in Obj, otherwise the loop stops with an exception
                // naming the item. Items processed before that stay applied.
                if(!(item.Obj is Step step)) throw new Exception("Не найден шаг " + item.Name + " !");
                // If photos exist and the item is unchecked, they are deleted. If none exist and
                // it is checked, one placeholder is added. Checked with photos, or unchecked
                // without, leaves things unchanged.
                if(GetPhotosByStepName(item.Name).Any())
                {
                    if(!item.IsChecked)
                    {
                        DeletePhotosByStepName(step.NAME);
                    }
                }
                else if(item.IsChecked)
                {
                    // The placeholder photo sets only its creation time. Whether it counts toward
                    // RealPhotosCount depends on DocPhoto.IsEmpty.
                    var img = new DocPhoto()
                    {
                        CREATE_DATE = DateTime.Now
                    };
                    AddPhoto(img, step);
                }
            }
        }
        public void FillFakePhotosBySteps()
        {
            // Applies only to non-dictionary categories. It adds one photo per step without
            // checking for existing ones, so calling it twice gives two photos per step.
            if (IsDict) return;
            foreach (var step in Steps)
            {
                var img = new DocPhoto()
                {
                    CREATE_DATE = DateTime.Now
                };
                AddPhoto(img, step);
            }
        }
    }
}
