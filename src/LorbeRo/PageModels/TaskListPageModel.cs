/*
 * Drives a tabbed task screen with an incoming tab and, when the login result allows it, an
 * outgoing tab, keeping two externally supplied task collections and an operators statistic bound
 * to the view. Init takes both collections from a tuple and wires their change events, and the
 * list's tap handler, to property notifications and navigation. Refreshing goes through
 * IAisService, with ICacheService merging cached chat messages into outgoing tasks. Busy flags and
 * statistic updates also arrive through MessagingCenter; those subscriptions are added on every
 * appearance and removed on every disappearance. Commands create outgoing tasks, turn an encrypted
 * QR payload into a new task, and open search and recent-document pages.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using TaltaRex.Models.TaskModels;
using LorbeRo.Addins;
using LorbeRo.Models.TaskModels;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using TaltaRex;
using TaltaRex.Addins;
using LorbeRo.Models;
using LorbeRo.Messages;
using LorbeRo.Models.ChatModels;
using LorbeRo.Pages;
using LorbeRo.Services;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace LorbeRo.PageModels
{
    public class TaskListPageModel : BasePageModel
    {
        /// <summary>
        /// Backing collection for the incoming list; it is replaced only through Init via the Tasks
        /// setter, never rebuilt here.
        /// </summary>
        private ObservableCollection<DocTask> _tasks;
        /// <summary>
        /// Backing collection for the outgoing list; it stays null when Init receives no second
        /// tuple item.
        /// </summary>
        private ObservableCollection<DocTask> _tasksOut;
        private bool _isOutBusy;
        /// <summary>
        /// Holds one statistic instance that later updates mutate in place, so bindings keep
        /// pointing at the same object.
        /// </summary>
        private OperatorsStat _stat;

        private IAisService _aisService;
        private IDialogService _dialog;
        private ICacheService _cache;

        public ObservableCollection<DocTask> Tasks
        {
            get { return _tasks; }

            set
            {
                // ObservableCollection does not override Equals, so this is a reference check and
                // re-assigning the same instance raises nothing.
                if (Equals(Tasks, value))
                {
                    return;
                }
                _tasks = value;
                // HasTasks is derived from the collection and has no backing field, so it must be
                // raised whenever the collection instance changes.
                RaisePropertyChanged("HasTasks");
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<DocTask> TasksOut
        {
            get { return _tasksOut; }

            set
            {
                if (Equals(TasksOut, value))
                {
                    return;
                }
                _tasksOut = value;
                // Same pattern as Tasks: HasOutTasks is computed from this collection and is
                // refreshed explicitly when the instance is replaced.
                RaisePropertyChanged("HasOutTasks");
                RaisePropertyChanged();
            }
        }

        public bool IsOutBusy
        {
            get { return _isOutBusy; }
            set
            {
                if (_isOutBusy == value)
                {
                    return;
                }
                _isOutBusy = value;
                RaisePropertyChanged();
            }
        }

        public OperatorsStat Stat
        {
            get { return _stat; }

            set
            {
                if (Equals(Stat, value))
                {
                    return;
                }
                _stat = value;
                RaisePropertyChanged();
            }
        }

        public bool CanOutTask
        {
            get
            {
                // Each step is null-checked, so a missing login result or receive info yields
                // false instead of throwing; GetLoginResult is called again for each step.
                return _aisService?.GetLoginResult() != null &&
                    _aisService.GetLoginResult().receiveInfo != null &&
                    _aisService.GetLoginResult().receiveInfo.CanOutTask;
            }
        }

        public bool IsOnlineIos
        {
            get { return IsOnline && Device.RuntimePlatform == Device.iOS; }
        }

        public bool DevMode
        {
            get { return Base.Current.DevMode; }
        }

        /// <summary>
        /// Plain public fields, not properties, so changing them raises no change notification and
        /// bound heights are not recalculated.
        /// </summary>
        public Int32 LabelHeight_Android = 20;
        public Int32 LabelHeight_IOS = 18;

        public Int32 GetTaskOutItemHeight
        {
            get
            {
                // Row height is a multiple of the per-platform label height: in dev mode 14 labels
                // (Android 20 × 14 = 280, iOS 18 × 14 = 252), otherwise 3 labels (60 or 54).
                return DevMode ? 
                        (Device.RuntimePlatform == Device.Android ? LabelHeight_Android * 14 : LabelHeight_IOS * 14) :
                        (Device.RuntimePlatform == Device.Android ? LabelHeight_Android * 3 : LabelHeight_IOS * 3);
            }
        }

        /// <summary>
        /// Guards ViewIsAppearing so tab setup and the first refresh run only once per page model
        /// instance.
        /// </summary>
        private bool _isLoaded;

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                if (_isLoaded == value)
                {
                    return;
                }
                _isLoaded = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Dependencies arrive through FreshMvvm's constructor injection; nothing else is set up
        /// here, as collections and handlers come later in Init.
        /// </summary>
        public TaskListPageModel(IAisService aisService, IDialogService dialog, ICacheService cache)
        {
            _aisService = aisService;
            _dialog = dialog;
            _cache = cache;
        }

        public bool HasTasks
        {
            // Computed from Tasks on every read, so Tasks must already be assigned; a null
            // collection would make Any throw.
            get { return Tasks.Any(); }
            // The setter stores nothing: it only re-raises HasTasks when the requested value
            // differs from the computed one, so the value itself is ignored.
            set
            {
                if (HasTasks == value)
                {
                    return;
                }
                RaisePropertyChanged("HasTasks");
            }
        }


        public bool HasOutTasks
        {
            // Same as HasTasks but over TasksOut, which may still be null if Init received no
            // outgoing collection.
            get { return TasksOut.Any(); }
            set
            {
                if (HasOutTasks == value)
                {
                    return;
                }
                RaisePropertyChanged("HasOutTasks");
            }
        }


        public void StartUpdStatTimer()
        {
            // Returning true from the callback keeps Device.StartTimer repeating every 5 seconds;
            // each call to this method starts one more independent timer.
            Device.StartTimer(TimeSpan.FromSeconds(5), OnGetNewOperatorsStat);
        }


        public bool OnGetNewOperatorsStat()
        {
            // Random.Next excludes its upper bound, so TotalCount falls in 90–99, FreeCount in
            // 50–59 and ReadyCount in 40–49, while AvgWaitTime is fixed at "3:30".
            var stat = new OperatorsStat
            {
                TotalCount = new Random().Next(90,100),
                FreeCount = new Random().Next(50,60),
                ReadyCount = new Random().Next(40,50),
                AvgWaitTime = "3:30",
            };

            // The statistic is published rather than assigned directly, so it reaches this page
            // model only while SubscribeToMessages is in effect, through UpdOperatorsStat on the
            // main thread.
            MessagingCenter.Send(new UpdStatMessage
            {
                Stat = stat,
            }, nameof(UpdStatMessage));

            return true;
        }

        public void UpdOperatorsStat(OperatorsStat stat)
        {
            App.Dbg($"update operators stat: {stat}", true);
            // The first update adopts the incoming instance; later updates copy its four fields
            // into the existing one so views bound to that object keep their reference.
            if (Stat == null)
            {
                Stat = stat;
            }
            else
            {
                Stat.TotalCount = stat.TotalCount;
                Stat.ReadyCount = stat.ReadyCount;
                Stat.FreeCount = stat.FreeCount;
                Stat.AvgWaitTime = stat.AvgWaitTime;
            }
            // Raised explicitly because copying fields leaves the Stat reference unchanged, so the
            // setter's equality check would never fire.
            RaisePropertyChanged("Stat");
        }

        /// <summary>
        /// Awaits the incoming-list request and discards any returned value; busy state is cleared
        /// on the main thread in both the success and error paths.
        /// </summary>
        public async Task RefreshTasksIn()
        {
            IsBusy = true;
            try
            {
                await _aisService.GetTaskListIn();
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The error dialog is awaited before IsBusy is cleared, so the busy indicator
                    // stays up until the user dismisses it.
                    await _dialog.ShowError("Ошибка получения списка входящих тасков: " + ex.Message);
                    IsBusy = false;
                });
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                App.Dbg("@@@@@@@@@@ FIX TABS IN", true);
                // On success the tab-switching command runs on the main thread; it acts only on
                // iOS.
                TestTabs2Command.Execute(null);
            });
        }

        private void OnStartBusyOut()
        {
            IsOutBusy = true;
        }

        private void OnStopBusyOut()
        {
            IsOutBusy = false;
        }

        /// <summary>
        /// Outgoing refresh is skipped entirely, without touching IsOutBusy, when the login result
        /// does not permit outgoing tasks.
        /// </summary>
        public async Task RefreshTasksOut()
        {
            try
            {
                if (!CanOutTask)
                {
                    return;
                }

                // Busy is raised through the main thread because this method may continue off the
                // UI thread after the awaits below.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsOutBusy = true;
                });

                var list = await _aisService.GetTaskListOut();
                if (list != null && list.Any())
                {
                    int all = 0;
                    foreach (var item in list)
                    {
                        // The outgoing request can return items of any direction; only Out items
                        // are normalised and merged, and the rest leave the counter unchanged.
                        if (item.Direction != TaskDirection.Out)
                        {
                            continue;
                        }
                        // A task still marked Uploading is reset to New, so it appears as not yet
                        // sent.
                        if (item.State == DocTaskState.Uploading)
                        {
                            item.State = DocTaskState.New;
                        }
                        var msgs = await _cache.GetTaskMessages(item);
                        all++;
                        // Cached messages are merged by ID, so a message already in the task is
                        // never added twice; for example cached IDs 1, 2, 3 against existing 2 add
                        // only 1 and 3.
                        for (int i = 0; i < msgs.Count; i++)
                        {
                            ChatMessage msg = msgs[i];
                            if (item.Messages.All(m => m.ID != msg.ID)) item.Messages.Add(msg);
                        }
                        // The counter rises by 2 per Out item, so it equals 2 right after the
                        // first Out item is processed, and the tab command runs once in the loop.
                        all++;
                        if (all == 2)
                        {
                            App.Dbg($"@@@@@@@@@@ FIX TABS . counter = {all}", true);
                            TestTabs2Command.Execute(null);
                        }
                    }
                    // Zero here means the list held no Out items, so the tab command still runs
                    // once even though nothing was merged.
                    if (all == 0)
                    {
                        App.Dbg($"@@@@@@@@@@ FIX TABS . counter = {all}", true);
                        TestTabs2Command.Execute(null);
                    }
                }

                // Agent updates are requested after the list is processed, and on every call,
                // including when the list is null or empty; a null result is not logged.
                var updates = await _aisService.DoAgentUpdates();
                updates?.Log();
            }
            catch (Exception exception)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _dialog.ShowError("Ошибка получения списка тасков: " + exception.Message);
                    IsOutBusy = false;
                });
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                IsOutBusy = false;
            });
        }

        /// <summary>
        /// Delegates refreshing to the page itself: tab 0 through the TaskListPage and the page at
        /// index 1 only if it is a TaskListOutPage.
        /// </summary>
        public async Task RefreshTasks()
        {
            var page = CurrentPage as TaskListPage;
            if (page != null)
            {
                page.StartRefresh();
                var pageOut = page.GetPageByIndex(1) as TaskListOutPage;
                if (pageOut != null)
                {
                    pageOut.StartRefresh();
                }
            }
        }

        /// <summary>
        /// Subscriptions are added on every appearance to pair with the unsubscribe in
        /// ViewIsDisappearing; everything after the IsLoaded check runs only on the first
        /// appearance.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            App.Dbg("TaskListPage ViewIsAppearing...", true);
            base.ViewIsAppearing(sender, e);
            SubscribeToMessages();
            if (!IsLoaded)
            {
                IsLoaded = true;
                Base.Current.IsTaskListLoaded = true;
            }
            else
            {
                return;
            }

            var nav = CurrentPage as TabbedPage;

            // With outgoing rights the second tab is selected; without them it is removed, so
            // after removal index 1 no longer refers to the outgoing page.
            if (CanOutTask)
            {
                var page = nav?.GetPageByIndex(1);
                if (page != null)
                {
                    nav.CurrentPage = page;
                }
            }
            else
            {
                nav?.Children?.RemoveAt(1);
            }

            App.Dbg("RefreshTasks begin", true);
            await RefreshTasks();
            App.Dbg("RefreshTasks END", true);

            App.Dbg("TaskListPage ViewIsAppearing END", true);
        }

        public void SubscribeToMessages()
        {
            // Statistic updates are marshalled to the main thread before they touch bound
            // properties; the busy handlers below set their flags directly on whatever thread
            // sends them.
            MessagingCenter.Subscribe<UpdStatMessage>(this, nameof(UpdStatMessage), (mes) =>
            {
                Device.BeginInvokeOnMainThread(() => UpdOperatorsStat(mes.Stat));
            });

            MessagingCenter.Subscribe<BusyStartTaskListInMessage>(this, nameof(BusyStartTaskListInMessage), (s) =>
            {
                IsBusy = true;
            });
            MessagingCenter.Subscribe<BusyStopTaskListInMessage>(this, nameof(BusyStopTaskListInMessage), (s) =>
            {
                IsBusy = false;
            });

            MessagingCenter.Subscribe<BusyStartTaskListOutMessage>(this, nameof(BusyStartTaskListOutMessage), (s) =>
            {
                IsOutBusy = true;
            });
            MessagingCenter.Subscribe<BusyStopTaskListOutMessage>(this, nameof(BusyStopTaskListOutMessage), (s) =>
            {
                IsOutBusy = false;
            });
        }

        /// <summary>
        /// Removes exactly the five subscriptions added in SubscribeToMessages; the
        /// DevModeChangedMessage subscription from Init is not removed here.
        /// </summary>
        public void UnSubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<UpdStatMessage>(this, nameof(UpdStatMessage));
            MessagingCenter.Unsubscribe<BusyStartTaskListInMessage>(this, nameof(BusyStartTaskListInMessage));
            MessagingCenter.Unsubscribe<BusyStopTaskListInMessage>(this, nameof(BusyStopTaskListInMessage));
            MessagingCenter.Unsubscribe<BusyStartTaskListOutMessage>(this, nameof(BusyStartTaskListOutMessage));
            MessagingCenter.Unsubscribe<BusyStopTaskListOutMessage>(this, nameof(BusyStopTaskListOutMessage));
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            UnSubscribeFromMessages();
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Subscribed once per page model in Init, so dev-mode changes re-evaluate DevMode
            // bindings even while the page is not visible.
            MessagingCenter.Subscribe<DevModeChangedMessage>(this, nameof(DevModeChangedMessage), (message) =>
            {
                RaisePropertyChanged(nameof(DevMode));
            });

            // initData must be a Tuple<object, object>; any other value leaves tupleData null and
            // the next line throws.
            var tupleData = initData as Tuple<object, object>;
            Tasks = tupleData.Item1 as ObservableCollection<DocTask>;
            // The collection-changed handler keeps HasTasks current as items are added or removed,
            // not only when the collection instance is replaced.
            if (Tasks != null)
            {
                Tasks.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
                {
                    RaisePropertyChanged("HasTasks");
                };
            }


            // The outgoing collection is optional; without it TasksOut stays null and HasOutTasks
            // cannot be read safely.
            if (tupleData.Item2 != null)
            {
                TasksOut = tupleData.Item2 as ObservableCollection<DocTask>;
                if (TasksOut != null)
                {
                    TasksOut.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
                    {
                        App.Dbg("!!! RaisePropertyChanged(nameof(HasOutTasks))", true);
                        RaisePropertyChanged("HasOutTasks");
                    };
                }
            }



            // The page must contain a ListView named "lv", or the handler registration throws;
            // tapping its rows opens task details.
            var lv = CurrentPage.FindByName<ListView>("lv");
            lv.ItemTapped += ItemTapped;
        }



        private DocTask _selectedItem;
        public DocTask SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;

                RaisePropertyChanged();

                // Any non-null selection runs ItemSelected, which clears the backing field without
                // raising a change.
                if (null != value)
                    ItemSelected.Execute(value);
            }
        }

        public Command TestTabsCommand
        {
            get
            {
                // Assumes the current page is a TabbedPage and simply selects the first tab.
                return new Command(() =>
                {
                    var tabbed = CurrentPage as TabbedPage;
                    tabbed.CurrentPage = tabbed.GetPageByIndex(0);
                });
            }
        }


        public Command OpenTaskChatCommand
        {
            get
            {
                return new Command(() =>
                {
                });
            }
        }



        public Command TestTabs2Command
        {
            get
            {
                // On iOS it selects the other tab and then returns to the one that was showing, so
                // the tab shown at the end stays the same; other platforms do nothing.
                return new Command(() =>
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        var tabbed = CurrentPage as TabbedPage;
                        if (tabbed.CurrentPage == tabbed.GetPageByIndex(1))
                        {
                            App.Dbg("@@@@@@@@@@ FIX TABS . opened OUT", true);
                            tabbed.CurrentPage = tabbed.GetPageByIndex(0);
                            tabbed.CurrentPage = tabbed.GetPageByIndex(1);
                        }
                        else
                        {
                            App.Dbg("@@@@@@@@@@ FIX TABS . opened IN", true);
                            tabbed.CurrentPage = tabbed.GetPageByIndex(1);
                            tabbed.CurrentPage = tabbed.GetPageByIndex(0);
                        }
                    }
                });
            }
        }

        public Command<DocTask> ItemSelected
        {
            get
            {
                return new Command<DocTask>(async (task) =>
                {
                    // Only the backing field is cleared, so a later selection of the same item
                    // still passes SelectedItem's equality check.
                    _selectedItem = null;
                });
            }
        }

        private async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView) sender).SelectedItem = null;
            // The ListView selection is cleared first so the same row can be tapped again; the
            // tapped item goes as init data to TaskDetailPageModel and is null if it is not a
            // DocTask.
            var task = e.Item as DocTask;
            await CoreMethods.PushPageModel<TaskDetailPageModel>(task, false, true);
        }

        private async void ItemOutTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Same tap handling as ItemTapped, but opens the item in NewTaskPageModel.
            var task = e.Item as DocTask;
            await CoreMethods.PushPageModel<NewTaskPageModel>(task, false, true);
        }

        public static char[] Trim(char[] str)
        {
            // Removes every NUL character wherever it occurs, not only at the ends; for example
            // 'a', '\0', 'b', '\0' becomes "ab".
            return str.Where(x => x != '\0').ToArray();
        }

        /// <summary>
        /// Expects exactly nine '^'-separated fields: ID, signing date, ENP, policy number, three
        /// name parts, birth date and state name; any other count throws.
        /// </summary>
        public DocInfo GetDocInfoFromQr(string qr)
        {
            var tokens = qr.Split('^');
            if (tokens.Count() != 9)
            {
                throw new Exception("Неверный QR код");
            }

            var doc = new DocInfo();
            if (string.IsNullOrEmpty(tokens[0]))
            {
                throw new Exception("Отсутствует ID заявки");
            }
            int id;
            // The ID must be non-empty and parse as an int, so "12" is accepted and "12a" throws.
            if (!int.TryParse(tokens[0], out id))
            {
                throw new Exception("Неверный ID заявки");
            }
            doc.ID = id;

            if (string.IsNullOrEmpty(tokens[1]))
            {
                throw new Exception("Отсутствует дата подписания заявки");
            }
            DateTime signDate;
            // Dates must match dd.MM.yyyy exactly under the invariant culture, with two-digit day
            // and month and a four-digit year.
            if (DateTime.TryParseExact(tokens[1], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None,
                out signDate) == false)
            {
                throw new Exception("Неверная дата подписания заявки");
            }
            doc.SIGNDATE = signDate;
            // Fields 2 to 6 and the final state name are copied as they are, so they may be empty
            // without an error.
            doc.ENP = tokens[2];
            doc.NPOLIS = tokens[3];
            doc.FAM = tokens[4];
            doc.IM = tokens[5];
            doc.OT = tokens[6];

            if (string.IsNullOrEmpty(tokens[7]))
            {
                throw new Exception("Отсутствует дата рождения");
            }
            DateTime bday;
            if (DateTime.TryParseExact(tokens[7], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None,
                out bday) == false)
            {
                throw new Exception("Неверная дата рождения");
            }
            doc.DR = bday;
            doc.STATE_NAME = tokens[8];
            return doc;
        }

        public async Task ScanQr(MobileBarcodeScanningOptions options = null, string title = "Сканируйте QR код", Action<ZXing.Result> onGetResult = null)
        {
            // The overlay is its own binding context, so its bindable properties resolve against
            // itself.
            var overlay = new ZXingDefaultOverlay();
            overlay.BindingContext = overlay;
            var scanPage = new ZXingScannerPage(options, overlay)
            {
                Title = title
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                scanPage.DefaultOverlayTopText = "Телефон должен быть в ландшафтном режиме";
            }
            // On the first result scanning stops, and the scanner page is popped on the main
            // thread before the callback runs, so any navigation the callback starts begins from
            // the list page.
            scanPage.OnScanResult += (result) =>
            {
                scanPage.IsScanning = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CurrentPage.Navigation.PopAsync();
                    if (onGetResult != null)
                    {
                        onGetResult(result);
                    }
                });
            };
            await CurrentPage.Navigation.PushAsync(scanPage);
        }

        public Command AddFromQrCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var opts = new MobileBarcodeScanningOptions
                    {
                        PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE }
                    };
                    // Only QR codes are accepted; the scanned text is decrypted with DES as UTF-8
                    // and its NUL characters are removed before parsing.
                    await ScanQr(opts, "Сканируйте QR код", async result =>
                    {
                        var encryptedText = result.Text;

                        string decryptedText = string.Empty;
                        try
                        {
                            decryptedText = AesCryptPcl.DecryptDes(encryptedText, "YOUR_DES_KEY", System.Text.Encoding.UTF8);
                            decryptedText = new string(Trim(decryptedText.ToCharArray()));

                            App.Dbg(decryptedText, true);
                        }
                        catch (Exception exception)
                        {
                            // Decryption and parsing failures each show their own message and
                            // stop, so no task is created from an unreadable code.
                            await _dialog.ShowError("Ошибка расшифровки QR кода");
                            App.Dbg(exception.Message, true);
                            return;
                        }

                        DocInfo doc = null;
                        try
                        {
                            doc = GetDocInfoFromQr(decryptedText);
                        }
                        catch (Exception exception)
                        {
                            await _dialog.ShowError("Ошибка получения информации из QR кода");
                            App.Dbg(exception.Message, true);
                            return;
                        }

                        // The service builds the task from the parsed document; it is flagged as
                        // coming from a QR code before its detail page opens.
                        var task = await _aisService.AddTaskByDoc(doc);
                        task.IsFromQr = true;
                        await CoreMethods.PushPageModel<TaskDetailPageModel>(task, false, true);
                    });
                });
            }
        }

        public Command GetLastCommand
        {
            get
            {
                return new Command(async () =>
                {
                    List<DocInfo> res = null;
                    // Requests the last 10 documents behind a loading indicator; a null result
                    // shows a three-second toast instead of the results page.
                    await _dialog.ShowLoading("Поиск...");
                    try
                    {
                        res = await _aisService.GetLastDocs(10);
                    }
                    catch (Exception exception)
                    {
                        await _dialog.ShowError($"Ошибка получения последних заявок: " + exception.Message);
                        return;
                    }
                    await _dialog.HideLoading();
                    if (res != null)
                    {
                        await CoreMethods.PushPageModel<DocSearchResultPageModel>(res, false, true);
                    }
                    else
                    {
                        await _dialog.Toast("Ничего не найдено", TimeSpan.FromSeconds(3));
                    }
                });
            }
        }


        public Command NewTaskCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Builds an outgoing task with empty signature and client photos before any
                    // service call.
                    var newTask = new DocTask();
                    newTask.Direction = TaskDirection.Out;
                    newTask.SignaturePhoto = new DocPhoto();
                    newTask.ClnPhoto = new DocPhoto();

                    _aisService.TrackEvent("new_out_task_on_client", new Dictionary<string, string>());

                    // Estimates the finish time from the statistic's "m:s" wait, for example
                    // "3:30" gives CREATE_DATE plus 3 minutes 30 seconds; an unparsable minutes
                    // part leaves EstimatedEndTime unset, and an unparsable seconds part keeps
                    // only the minutes.
                    if (!string.IsNullOrEmpty(Stat?.AvgWaitTime))
                    {
                        var waitParts = Stat.AvgWaitTime.Split(':');
                        if (waitParts.Length == 2)
                        {
                            int minutes;
                            if (int.TryParse(waitParts[0], out minutes))
                            {
                                newTask.EstimatedEndTime = newTask.CREATE_DATE.AddMinutes(minutes);
                                int seconds;
                                if (int.TryParse(waitParts[1], out seconds))
                                {
                                    newTask.EstimatedEndTime = newTask.EstimatedEndTime.AddSeconds(seconds);
                                }
                            }
                        }
                    }

                    // The editing page is opened first and the task is registered with the service
                    // only after that push completes.
                    await CoreMethods.PushPageModel<NewTaskPageModel>(newTask, false, true);
                    await _aisService.AddTaskOut(newTask);
                });
            }
        }

        public Command SearchCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Passes true as init data to the search page model.
                    await CoreMethods.PushPageModel<AgreeSearchPageModel>(true);
                });
            }
        }

        public Command RefreshCommand
        {
            get
            {
                // Performs the same incoming refresh as RefreshTasksIn, but sets IsBusy on the
                // calling thread and skips the iOS tab switch.
                return new Command(async () =>
                {
                    IsBusy = true;
                    try
                    {
                        await _aisService.GetTaskListIn();
                    }
                    catch (Exception exception)
                    {
                        await _dialog.ShowError("Ошибка получения списка тасков: "+exception.Message);
                        IsBusy = false;
                        return;
                    }
                    IsBusy = false;
                });
            }
        }


        public Command GetAgentUpdatesCommand
        {
            get
            {
                return new Command(async () =>
                {
                });
            }
        }
    }
}
