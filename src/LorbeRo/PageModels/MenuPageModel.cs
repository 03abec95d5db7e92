/*
 * Drives the side menu of a master-detail shell: it holds the incoming and outgoing task
 * collections, builds the menu entries with their navigation containers, and swaps the detail page
 * when an entry is chosen. Init must run before FillMenu, because it creates both task
 * collections, subscribes to task messages, reads the login and agent from the service and takes
 * the MasterDetailPage from initData. Task messages sent through MessagingCenter insert, remove or
 * replace items in the two collections, and the tasks menu item watches the incoming collection to
 * refresh its count badge. Commands cover help, agent info, logout with a warning about unsent
 * outgoing tasks, and closing the app.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TaltaRex;
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using Plugin.VersionTracking;
using TaltaRex.Models;
using TaltaRex.Models.TaskModels;
using TaltaRex.Services;
using LorbeRo.Messages;
using LorbeRo.Services;

namespace LorbeRo.PageModels
{
    public class MenuPageModel : BasePageModel
    {
        private readonly IAisService _aisService;
        private readonly IDialogService _dialog;
        private readonly ICacheService _cache;

        /// <summary>
        /// Incoming tasks. The message handlers go through the field, but TasksMenuItem keeps the
        /// instance it was given, so replacing this collection after FillMenu leaves the badge
        /// watching the old one.
        /// </summary>
        private ObservableCollection<DocTask> _tasks;
        public ObservableCollection<DocTask> Tasks
        {
            get => _tasks;
            set
            {
                if (Equals(Tasks, value)) return;
                _tasks = value;
                RaisePropertyChanged(nameof(Tasks));
            }
        }

        /// <summary>
        /// Outgoing tasks: the message handlers route here every task whose Direction is not In.
        /// </summary>
        private ObservableCollection<DocTask> _tasksOut;
        public ObservableCollection<DocTask> TasksOut
        {
            get => _tasksOut;
            set
            {
                if (Equals(TasksOut, value)) return;
                _tasksOut = value;
                RaisePropertyChanged(nameof(TasksOut));
            }
        }

        public string CurVersion => CrossVersionTracking.Current.CurrentVersion;

        /// <summary>
        /// False when there is no service, no login result or no receiveInfo; otherwise it reads
        /// the flag from a second GetLoginResult call.
        /// </summary>
        public bool CanDevelope => _aisService?.GetLoginResult()?.receiveInfo != null && _aisService.GetLoginResult().receiveInfo.CanDevelope;

        /// <summary>
        /// Backed by the shared Base.Current state rather than a field. Setting the value it
        /// already has returns early, so no DevModeChangedMessage is sent and no change is raised.
        /// </summary>
        public bool DevMode
        {
            get => Base.Current.DevMode;
            set
            {
                if (DevMode == value) return;
                    
                Base.Current.DevMode = value;

                App.Dbg($"DevMode = {DevMode}");
                MessagingCenter.Send(new DevModeChangedMessage(), nameof(DevModeChangedMessage));

                RaisePropertyChanged(nameof(DevMode));
            }
        }

        private Login _login;
        public Login Login
        {
            get => _login;
            set
            {
                if (Equals(Login, value)) return;
                _login = value;
                RaisePropertyChanged(nameof(Login));
            }
        }

        private MenuContainer _menu;
        public MenuContainer Menu
        {
            get => _menu;
            set
            {
                if (Equals(Menu, value)) return;
                _menu = value;
                // ItemSelected is raised too, so bindings fetch the command again once a new menu
                // exists.
                RaisePropertyChanged(nameof(ItemSelected));
                RaisePropertyChanged(nameof(Menu));
            }
        }

        private CLN_CLIENTS _agent;
        public CLN_CLIENTS Agent
        {
            get => _agent;
            set
            {
                if (Equals(Agent, value)) return;
                _agent = value;
                RaisePropertyChanged(nameof(Agent));
            }
        }

        /// <summary>
        /// Set in Init from initData; it is null when initData is not a MasterDetailPage, and
        /// FillMenu needs it for both the container and the Master.
        /// </summary>
        public MasterDetailPage MDPage;

        private Page _taskListPage;
        public Page TaskListPage
        {
            get => _taskListPage;
            set
            {
                if (Equals(TaskListPage, value)) return;
                _taskListPage = value;
                RaisePropertyChanged(nameof(TaskListPage));
            }
        }

        private Page _helpPage;
        public Page HelpPage
        {
            get => _helpPage;
            set
            {
                if (Equals(HelpPage, value)) return;
                _helpPage = value;
                RaisePropertyChanged(nameof(HelpPage));
            }
        }
        
        private Page _givePolicyPage;
        public Page GivePolicyPage
        {
            get => _givePolicyPage;
            set
            {
                if (Equals(GivePolicyPage, value)) return;
                _givePolicyPage = value;
                RaisePropertyChanged(nameof(GivePolicyPage));
            }
        }

        public MenuPageModel(IAisService aisService,
            IDialogService dialog,
            ICacheService cache)
        {
            _aisService = aisService;
            _dialog = dialog;
            _cache = cache;
        }

        /// <summary>
        /// Wraps this menu page in its own navigation container for the Master, then creates a
        /// MenuContainer, which also becomes App.Menu. Items added through AddItem can later be
        /// found by title. Help is only built through CreateNavContainer and never added to Items,
        /// so it is reachable through HelpPage alone. The method ends by showing the task list.
        /// </summary>
        public void FillMenu()
        {
            var taskPage = new FreshNavigationContainer(CurrentPage, "MasterPageArea")
            {
                Title = "Меню",
                Icon = (FileImageSource)"menu",
                BarBackgroundColor = App.GetColor("BrandColor"),
                BarTextColor = Color.White
            };

            Menu = new MenuContainer(MDPage);

            // Define Menu Items

            var data = new Tuple<object, object>(Tasks, TasksOut);
            // The badge counts the incoming collection, and both collections go as Data to
            // TaskListPageModel. With recreateAlways false, this one page is reused on every
            // visit, so list state survives menu switches.
            TaskListPage = Menu.AddItem(new TasksMenuItem(_tasks, typeof(TaskListPageModel), 
                MenuItemNames.ItemName_Tasks, "md-photo-camera", data, false));

            HelpPage =  Menu.CreateNavContainer(typeof(HelpPageModel),
                MenuItemNames.ItemName_Help);

            // recreateAlways true: every selection by title resolves a new page model, so nothing
            // carries over between visits.
            GivePolicyPage = Menu.AddItem(new BaseMenuItem(typeof(GivePolicyPageModel),
                "Выдача полиса", "md-assignment-turned-in", null, true));


            Menu.AddItem(new BaseMenuItem(typeof(SignPageModel),
                "Прикрепить подпись", "md-border-color", null, true));


            Menu.AddItem(new BaseMenuItem(typeof(ScanPassportPageModel),
                "Сканировать паспорт", "md-subtitles", null, true));


            // Assigned after all items exist; the detail is then set to the task list.
            MDPage.Master = taskPage;
            
            ShowTaskListPage();
        }

        public void ShowTaskListPage()
        {
            Menu.SetDetail(TaskListPage);
        }
        /// <summary>
        /// Paired with ViewIsAppearing, which subscribes again, so task messages reach this model
        /// only while the menu view is shown.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            UnSubscribeFromTaskMessages();
            base.ViewIsDisappearing(sender, e);
        }
        public void UnSubscribeFromTaskMessages()
        {
            MessagingCenter.Unsubscribe<TaskAddedMessage>(this, nameof(TaskAddedMessage));
            MessagingCenter.Unsubscribe<TaskRemovedMessage>(this, nameof(TaskRemovedMessage));
            MessagingCenter.Unsubscribe<TaskListInRefreshMessage>(this, nameof(TaskListInRefreshMessage));
            MessagingCenter.Unsubscribe<TaskListOutRefreshMessage>(this, nameof(TaskListOutRefreshMessage));
        }
        /// <summary>
        /// Clears first and then copies, so a null source leaves the target empty. Example: copying
        /// [a, b] into [x, y, z] leaves [a, b]; Clear raises a Reset, followed by one Add
        /// notification per item.
        /// </summary>
        public void RefreshCollectionByCollection<T>(ICollection<T> fromList, ICollection<T> toList)
        {
            toList.Clear();

            if (fromList == null)
                return;

            foreach (var item in fromList)
                toList.Add(item);
        }

        /// <summary>
        /// New tasks go to index 0, so the newest is shown first. Messages whose Task is null are
        /// ignored. Removal relies on DocTask equality to find the item.
        /// </summary>
        public void SubscribeToTaskMessages()
        {
            MessagingCenter.Subscribe<TaskAddedMessage>(this, 
                nameof(TaskAddedMessage), 
                (sender) =>
                {
                    if (sender.Task == null)
                        return;

                    if (sender.Task.Direction == TaskDirection.In)
                        _tasks.Insert(0, sender.Task);
                    else
                        _tasksOut.Insert(0, sender.Task);
                });
            MessagingCenter.Subscribe<TaskRemovedMessage>(this, 
                nameof(TaskRemovedMessage),
                (sender) =>
                {
                    if (sender.Task == null)
                        return;

                    if (sender.Task.Direction == TaskDirection.In)
                        _tasks.Remove(sender.Task);
                    else
                        _tasksOut.Remove(sender.Task);
                });
            MessagingCenter.Subscribe<TaskListInRefreshMessage>(this, 
                nameof(TaskListInRefreshMessage),
                (sender) => { RefreshCollectionByCollection(sender.TaskList, _tasks); });
            MessagingCenter.Subscribe<TaskListOutRefreshMessage>(this, 
                nameof(TaskListOutRefreshMessage),
                (sender) => { RefreshCollectionByCollection(sender.TaskList, _tasksOut); });
        }
        /// <summary>
        /// The order matters: both collections must exist before SubscribeToTaskMessages, because
        /// the handlers write to _tasks and _tasksOut directly. FillMenu reads them as well. The
        /// ListView named "lv" must be in the page, since its ItemTapped is hooked here.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            Tasks = new ObservableCollection<DocTask>();
            TasksOut = new ObservableCollection<DocTask>();

            SubscribeToTaskMessages();

            Login = _aisService.GetLoginResult();
            Agent = _aisService.GetAgentInfo();

            MDPage = initData as MasterDetailPage;

            MessagingCenter.Subscribe(this, "Hi", (MenuPageModel sender) =>
            {
            });

            var list = CurrentPage.FindByName<ListView>("lv");
            list.ItemTapped += ItemTapped;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing (sender, e);

            // Adds again the task message handlers that ViewIsDisappearing dropped; on the first
            // showing they replace the ones Init added.
            UnSubscribeFromTaskMessages();
            SubscribeToTaskMessages();

            if (Base.Current.MenuAlreadyLoaded) return;

            Base.Current.MenuAlreadyLoaded = true;
        }

        private MenuPageModel.BaseMenuItem _selectedMenuItem;
        /// <summary>
        /// A non-null item runs ItemSelected, which navigates by its Title. Setting null clears the
        /// selection without navigating. Setting the same item again does nothing because of the
        /// Equals check.
        /// </summary>
        public MenuPageModel.BaseMenuItem SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            set
            {
                if (Equals(_selectedMenuItem, value)) return;
                _selectedMenuItem = value;
                RaisePropertyChanged(nameof(SelectedMenuItem));

                if (value != null)
                    ItemSelected.Execute(value);
            }
        }

        /// <summary>
        /// Clearing the selection lets the same row be tapped again. Navigation looks the item up
        /// by Title, so titles act as keys; with duplicates, the first match wins.
        /// </summary>
        private async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            if (e.Item is BaseMenuItem item)
                Menu.SetDetail(item.Title);
        }
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is BaseMenuItem item)
            {
                var list = CurrentPage.FindByName<ListView>("lv");
                list.SelectedItem = null;

                Menu.SetDetail(item.Title);
            }
        }

        /// <summary>
        /// One menu entry. Page is filled by AddItem, and when RecreateAlways is set,
        /// SetDetail(string) replaces Page with a new container on every selection. Data becomes
        /// the init data of the resolved page model.
        /// </summary>
        public class BaseMenuItem : BindableObject
        {
            public string Title { get; set; }
            public string IconSource { get; set; }
            public object Data { get; set; }
            public Page Page { get; set; }
            public Type PageModelType { get; set; }
            public bool RecreateAlways { get; set; }

            public virtual string MyStr { get; set; }

            public BaseMenuItem(Type pageModelType, string title, string iconSource, object data, bool recreateAlways = false)
            {
                PageModelType = pageModelType;
                Title = title;
                IconSource = iconSource;
                Data = data;
                RecreateAlways = recreateAlways;
            }
        }

        public class TasksMenuItem : BaseMenuItem
        {
            private ObservableCollection<DocTask> _tasks;

            private string _tmp;
            /// <summary>
            /// The getter always reports the live count of the wrapped collection; the setter does
            /// not change what the getter returns, it tells the bound badge to read it again.
            /// </summary>
            public override string MyStr
            {
                get
                {
                    return $"{_tasks.Count}";
                }
                set
                {
                    _tmp = "123";
                    OnPropertyChanged();
                }
            }

            public TasksMenuItem(ObservableCollection<DocTask> tasks, 
                Type pageModelType, string title, string iconSource, object data, bool recreateAlways = false) 
                : base(pageModelType, title, iconSource, data, recreateAlways)
            {
                _tasks = tasks;

                // On Add or Remove the handler reads MyStr, which is the live count, parses it and
                // writes it back; the write only raises the change. Example: inserting into 4
                // tasks gives "5", it parses to 5, and the badge re-reads 5. Reset, Move and
                // Replace do not trigger the refresh.
                _tasks.CollectionChanged += (sender, args) =>
                {
                    if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                        args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                    {
                        int count = 0;
                        int.TryParse(MyStr, out count);
                        MyStr = count.ToString();
                    }
                };
            }
        }

        /// <summary>
        /// Keeps the added entries and switches the detail of the stored MasterDetailPage. The
        /// constructor stores the instance in App.Menu, so the most recently built container is the
        /// global one.
        /// </summary>
        public class MenuContainer
        {
            public List<BaseMenuItem> Items { get; set; } = new List<BaseMenuItem>();

            public MasterDetailPage _masterDetailPage { get; set; }

            public MenuContainer(MasterDetailPage masterDetailPage)
            {
                _masterDetailPage = masterDetailPage;

                App.Menu = this;
            }

            /// <summary>
            /// The page is built right away, even for RecreateAlways items, whose page is then
            /// replaced at each selection. The returned container is the one stored in
            /// menuItem.Page.
            /// </summary>
            public Page AddItem(BaseMenuItem menuItem)
            {
                App.Dbg("Add menu item " + menuItem.Title + " " + menuItem.PageModelType.FullName);

                var navContainer = CreateNavContainer(menuItem.PageModelType, menuItem.Title, menuItem.Data);
                menuItem.Page = navContainer;
                Items.Add(menuItem);
                return navContainer;
            }

            /// <summary>
            /// Resolves the page model with data as its init data and wraps the page in a
            /// FreshNavigationContainer named after the entry.
            /// </summary>
            public virtual FreshNavigationContainer CreateNavContainer(Type pageModelType, string name, object data = null)
            {
                return new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel(
                    pageModelType, data), name);
            }

            protected virtual Page CreateContainerPage(Page page)
            {
                return new NavigationPage(page);
            }

            public void ShowTasks()
            {
                SetDetail(MenuItemNames.ItemName_Tasks);
            }
           
            /// <summary>
            /// Expects a NavigationPage, such as the FreshNavigationContainer that
            /// CreateNavContainer returns. It restyles the bar in the brand colour and closes the
            /// master drawer by setting IsPresented to false.
            /// </summary>
            public void SetDetail(Page page)
            {
                var navPage = page as NavigationPage;

                navPage.BarBackgroundColor = App.GetColor("BrandColor");
                navPage.BarTextColor = Color.White;

                _masterDetailPage.Detail = navPage;

                _masterDetailPage.IsPresented = false;
            }

            /// <summary>
            /// Finds the entry by exact Title match. Only RecreateAlways entries get a fresh
            /// container; the others reuse the Page stored by AddItem.
            /// </summary>
            public void SetDetail(string name)
            {
                var item = Items.FirstOrDefault(item1 => item1.Title == name);

                if (item.RecreateAlways)
                {
                    item.Page = CreateNavContainer(item.PageModelType, item.Title, item.Data);
                }

                SetDetail(item.Page);
            }
        }
        /// <summary>
        /// Each read builds a new Command, which navigates by the item's Title through whatever
        /// Menu is current when it runs.
        /// </summary>
        public Command<BaseMenuItem> ItemSelected
        {
            get
            {
                return new Command<BaseMenuItem>((item) =>
                {
                    Menu.SetDetail(item.Title);
                });
            }
        }

        /// <summary>
        /// Replaces the whole MainPage with the camera page and hides its navigation bar, so the
        /// master-detail shell is left behind.
        /// </summary>
        public Command CameraTestCommand => new Command(async () =>
        {
            var page = FreshPageModelResolver.ResolvePageModel<CameraPageModel>();
            NavigationPage.SetHasNavigationBar(page, false);
            Application.Current.MainPage = page;
        });

        public async Task proc1()
        {
            await proc2();
        }

        public async Task proc2()
        {
            await proc3();
        }

        public async Task proc3()
        {
            throw new Exception("test exception");
        }

        public Command TestPingCommand => new Command(async () =>
        {
            await proc1();

            if (!await _aisService.Ping())
                await _dialog.ShowError("Ошибка получения пинга");
        });

        /// <summary>
        /// HelpPage is not in Items, so it is shown by page rather than by title.
        /// </summary>
        public Command ShowHelpCommand => new Command(async () =>
        {
            Menu.SetDetail(HelpPage);
        });
        public Command ShowAgentInfoCommand => new Command(async () =>
        {
            // Offline there is no login and no agent: the dialog shows what is known.
            await _dialog.ShowMessage(Agent?.DEFAULTNAME + "\n" + Login?.receiveInfo?.USER?.NAME, "Агент");
        });
        /// <summary>
        /// Counts outgoing tasks that are not real or still have blobs to send. Example: of three
        /// outgoing tasks, one with IsReal false and one with pending blobs give unsent = 2, so the
        /// warning is prepended to the question. Answering "Нет" returns before any side effect.
        /// </summary>
        public Command LogoutCommand => new Command(async () =>
        {
            var addStr = string.Empty;

            var notSavedTasks = _aisService.JustGetTaskListOut();

            if (notSavedTasks != null && notSavedTasks.Any())
            {
                var unsent = notSavedTasks.Count(task =>
                        task.Direction == TaskDirection.Out &&
                        (!task.IsReal || task.GetBlobsForSend().Any()));
                if (unsent > 0)
                    addStr = "Имеется " + unsent + " не отправленных исходящих заданий. " + 
                             "При выходе все неотправленные задания будут утеряны. ";
            }
          
            var ok = await _dialog.ConfirmAsync("Внимание !", addStr + "Вы действительно хотите выйти ?", "Да", "Нет");
                
            if (!ok) return;

            _aisService.TrackEvent("logOut", new Dictionary<string, string>
            {
                { "LogId", _aisService.GetLoginResult()?.receiveInfo.LOGID?.ToString() }
            });
            
            // After confirming, it stops agent update checks, deletes all cached data, logs off
            // with true and makes a fresh login page the MainPage, while the loading dialog is
            // shown.
            await _dialog.ShowLoading("Выход..");
            
            _aisService.StopCheckAgentUpdates();
            await FreshIOC.Container.Resolve<ICacheService>().DeleteAll();
            await _aisService.Logoff(true);

            await _dialog.HideLoading();

            var page = FreshPageModelResolver.ResolvePageModel<LoginPageModel>();
            Application.Current.MainPage = page;
        });

        /// <summary>
        /// Unlike logout, it logs off with false and calls Shutdown instead of DeleteAll on the
        /// cache, then closes the app through the platform service. When no ICloseApplication is
        /// registered, the app is not closed.
        /// </summary>
        public Command ExitCommand => new Command(async () =>
        {
            await _dialog.ShowLoading("Выход..");
            await _aisService.Logoff(false);
            FreshIOC.Container.Resolve<ICacheService>().Shutdown();
            await _dialog.HideLoading();

            DependencyService.Get<ICloseApplication>()?.closeApplication();
        });
    }
}
