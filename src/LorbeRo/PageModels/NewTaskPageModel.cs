/*
 * Drives a task screen that combines a chat about the task with a photo questionnaire. Init runs
 * InitChat, FillDicts, InitIndexes and then SetMyPropertyChanged, in that order, so the starting
 * picker indexes are read from Task.PlcParams without being written back. Chat messages arrive as
 * MessagingCenter broadcasts and are filtered by task id before being added on the main thread.
 * Outgoing text, image and file messages follow one path: they are added to Messages, broadcast as
 * AddChatMessageByMeMessage, then sent to the server and cached. Taps on the photo list open a
 * menu or capture a photo, which is resized, saved to the cache and given a location in the
 * background. The dictionary selections decide through VISIBILITY tags which step photo slots
 * ReSetTaskPhotos keeps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using TaltaRex;
using TaltaRex.Models.TaskModels;
using FreshMvvm;
using Microsoft.AppCenter.Analytics;
using Plugin.FilePicker.Abstractions;
using Plugin.Geolocator.Abstractions;
using Plugin.ImageEdit;
using Plugin.ImageEdit.Abstractions;
using Plugin.Permissions.Abstractions;
using LorbeRo.Addins;
using LorbeRo.Extensions;
using LorbeRo.Messages;
using LorbeRo.Models;
using LorbeRo.Models.ChatModels;
using LorbeRo.Models.TaskModels;
using LorbeRo.Pages;
using LorbeRo.Services;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    /// <summary>
    /// Task, CurrentPage, the _aisService, _cache and _dialog fields, GetPhotoBytes and
    /// SaveTaskToCache are all inherited from BaseTaskPageModel; this class adds chat handling and
    /// the questionnaire on top of them.
    /// </summary>
    public class NewTaskPageModel : BaseTaskPageModel, IChatPageModel
    {
        /// <summary>
        /// Backing field for Messages; InitChat sets it to the task's own collection, so later adds
        /// through Messages also appear in Task.Messages.
        /// </summary>
        ObservableCollection<ChatMessage> _Messages;
        public ObservableCollection<ChatMessage> Messages
        {
            get
            {
                return _Messages;
            }
            set
            {
                // Equals here compares the collection references, so assigning the same collection
                // again raises no change.
                if (Equals(Messages, value)) return;
                _Messages = value;                
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Text typed in the chat entry; every send command clears it once its message has been
        /// built.
        /// </summary>
        string _OutGoingText;
        public string OutGoingText
        {
            get { return _OutGoingText; }
            set
            {
                // Ordinal comparison, so a change that differs only in letter case still raises a
                // property change.
                if (string.Equals(_OutGoingText, value, StringComparison.Ordinal))
                    return;
                _OutGoingText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// IDs of messages that were already marked viewed when InitChat ran;
        /// SaveNewMesaggesToCache skips incoming messages whose ID is listed here.
        /// </summary>
        public List<int> ViewedMessages = new List<int>();

        /// <summary>
        /// True only while InitChat assigns Messages; the catch path clears it again before
        /// rethrowing.
        /// </summary>
        private bool _IsChatBusy;
        public bool IsChatBusy
        {
            get { return _IsChatBusy; }
            set
            {
                if (_IsChatBusy == value) return;

                _IsChatBusy = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Both operator values are null while Task is null, because of the null-conditional
        /// access.
        /// </summary>
        public string OperatorName => Task?.OPERATOR_NAME;
        public string OperatorPhone => Task?.OPERATOR_PHONE;
        /// <summary>
        /// A constant false for bindings; it never changes and raises no change.
        /// </summary>
        public bool GetFalse => false;

        /// <summary>
        /// Reads the global flag on every get; Init subscribes to DevModeChangedMessage and raises
        /// a change for it there, so bindings refresh when the mode flips.
        /// </summary>
        public bool DevMode => Base.Current.DevMode;

        /// <summary>
        /// True when the entry on the page holds between 1 and 8 characters: "1234" gives true,
        /// while an empty entry or "123456789" gives false. No setter in this class raises a change
        /// for this value, so the view has to ask for it again.
        /// </summary>
        public bool VsErrorVisible
        {
            get
            {
                var vs = (CurrentPage as NewTaskPage).GetVsEntry;
                var entryText = vs.Text;
                return !string.IsNullOrEmpty(entryText) && entryText.Length > 0 && entryText.Length < 9;
            }
        }

        /// <summary>
        /// True only for a non-null, real task whose ID equals myId. The checks run in order, so a
        /// null or non-real task returns false before the ID is read.
        /// </summary>
        public bool IsRealAndHaveId(int myId)
        {
            if (Task == null) return false;
            if (!Task.IsReal) return false;
            if (Task.ID.Value != myId) return false;

            return true;
        }

        /// <summary>
        /// FreshMvvm resolves page models through constructor injection; the three services are
        /// kept in fields that the chat, cache and dialog code uses.
        /// </summary>
        public NewTaskPageModel(IAisService aisService, ICacheService cache, IDialogService dialog)
        {
            _aisService = aisService;
            _cache = cache;
            _dialog = dialog;
        }

        /// <summary>
        /// Stops the OpenTaskChatMessage handler from being added again each time the page appears.
        /// Nothing in this class resets it, so that subscription stays in place while the page is
        /// hidden.
        /// </summary>
        private bool _IsSubscribedToOpenTaskChatMessage;
        public bool IsSubscribedToOpenTaskChatMessage
        {
            get { return _IsSubscribedToOpenTaskChatMessage; }
            set
            {
                if (_IsSubscribedToOpenTaskChatMessage == value) return;

                _IsSubscribedToOpenTaskChatMessage = value;
                RaisePropertyChanged();
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Adds again the new-message handler that ViewIsDisappearing dropped; on the first
            // showing it replaces the one InitChat added.
            MessagingCenter.Unsubscribe<OnGetNewChatMessageMessage>(this, "OnGetNewChatMessageMessage");
            SubscribeToNewMessage();

            if (!IsSubscribedToOpenTaskChatMessage)
            {
                // Opens the chat tab only for a broadcast that carries this task's ID; a message
                // with a null TaskId is ignored.
                MessagingCenter.Subscribe<OpenTaskChatMessage>(this, "OpenTaskChatMessage", (message) =>
                {
                    if (message.TaskId != null && message.TaskId == Task.ID)
                        OpenChat();
                });
                IsSubscribedToOpenTaskChatMessage = true;
            }
        }

        /// <summary>
        /// Async void. base.ViewIsDisappearing runs only after the task save has been awaited.
        /// </summary>
        protected async override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Drops the new-message handler, so incoming messages are not appended while the page
            // is hidden; ViewIsAppearing adds it again.
            MessagingCenter.Unsubscribe<OnGetNewChatMessageMessage>(this, "OnGetNewChatMessageMessage");

            // Saves only when the service's task list still holds this task, found by Contains and
            // the task's equality. The new-message save is started without being awaited.
            if (_aisService.JustGetTaskListOut().Contains(Task))
            {
                await SaveTaskToCache();
                SaveNewMesaggesToCache();
            }

            base.ViewIsDisappearing(sender, e);
        }


        /// <summary>
        /// Subscribes first, so messages for this task are caught from the start; ViewIsAppearing
        /// later unsubscribes and subscribes again, which leaves a single handler. Messages is
        /// bound only for a real task; otherwise it stays null.
        /// </summary>
        public async Task InitChat()
        {
            SubscribeToNewMessage();
            if (Task.IsReal)
            {
                IsChatBusy = true;
                try
                {
                    // The try block resets IsChatBusy on failure, so the busy flag never stays set
                    // after an exception is rethrown.
                    Messages = Task.Messages;
                    IsChatBusy = false;
                }
                catch (Exception err)
                {
                    IsChatBusy = false;
                    Console.WriteLine(err);
                    throw;
                }

                ScrollToLastMessage();
            }

            // Runs whether or not the task is real. Messages without an ID cannot be recorded and
            // are skipped.
            if (Task.Messages != null && Task.Messages.Any())
            {
                foreach (var message in from message in Task.Messages where message.MessageIsViewed select message)
                {
                    if (message.ID != null) ViewedMessages.Add((int)message.ID);
                }
            }
        }

        /// <summary>
        /// The chat is the tab at index 2 of the tabbed page. The result is false when CurrentPage
        /// is not a TabbedPage.
        /// </summary>
        public bool IsChatOpened()
        {
            var tabbed = CurrentPage as TabbedPage;
            if (tabbed == null)
                return false;

            return tabbed.CurrentPage == tabbed.GetPageByIndex(2);
        }

        /// <summary>
        /// Does nothing if the chat tab is already showing or the page has no tabs. Otherwise the
        /// tab switch and scroll run once, after 300 ms.
        /// </summary>
        public void OpenChat()
        {
            if (IsChatOpened())
                return;

            var tabbed = CurrentPage as TabbedPage;
            if (tabbed == null)
                return;

            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                tabbed.CurrentPage = tabbed.GetPageByIndex(2);
                ScrollToLastMessage();
                // Returning false from the Device.StartTimer callback stops the timer, so the
                // callback runs only once.
                return false;
            });
        }

        /// <summary>
        /// Targets the first message not yet viewed, or the last message when all are viewed. For
        /// example, with viewed, viewed, unviewed id 7, unviewed id 8, it picks id 7. It reuses the
        /// AddChatMessageByMeMessage broadcast to point the chat view at that message.
        /// </summary>
        public void ScrollToLastMessage()
        {
            if (Messages != null && Messages.Any())
            {
                ChatMessage messageLast = Messages.FirstOrDefault(message => !message.MessageIsViewed) ?? Messages.Last();
                App.Dbg($"### ScrollTo LAST message: id = {messageLast.ID}, contentType = {messageLast.ContentType}");
                MessagingCenter.Send(new AddChatMessageByMeMessage() { ChatMessage = messageLast }, "AddChatMessageByMeMessage");
            }
        }

        /// <summary>
        /// Static and stateless: it only broadcasts the task ID to whoever subscribes to
        /// ChatScrollToLastNotViewedMessage.
        /// </summary>
        public static void SendScrollToLastNotViewedMessage(int taskid)
        {
            MessagingCenter.Send(new ChatScrollToLastNotViewedMessage() { TaskId = taskid }, "ChatScrollToLastNotViewedMessage");
        }


        //RECIEVE MESSAGE
        public void SubscribeToNewMessage()
        {
            // Broadcasts with a null ChatMessage are ignored. Each call adds a subscription under
            // the same key, which is why ViewIsAppearing unsubscribes before calling this.
            MessagingCenter.Subscribe<OnGetNewChatMessageMessage>(this, "OnGetNewChatMessageMessage", async (OnGetNewChatMessageMessage sender) =>
            {
                if (sender.ChatMessage != null)
                {
                    await OnGetNewMessage(sender.ChatMessage);
                }
            });
        }

        //test
        public async Task TestAgentUpates()
        {
            AgentUpdates updates;
            try
            {
                updates = await _aisService.DoAgentUpdates();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            updates?.Log();

        }

        /// <summary>
        /// An expression-bodied property, so each read builds a new Command. Failures end in an
        /// error dialog and are not rethrown.
        /// </summary>
        public Command TestAgentUpdatesCommand
            => new Command(async () =>
            {
                try
                {
                    await TestAgentUpates();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    await _dialog.ShowError("Ошибка тестирования: " + e.Message);                    
                }
            });
        

        /// <summary>
        /// Switches to the chat tab at once, without the already-open check, the 300 ms delay or
        /// the scroll that OpenChat does.
        /// </summary>
        public void ShowChat()
        {
            var tabbed = CurrentPage as TabbedPage;
            var page = tabbed?.GetPageByIndex(2);
            if (page == null) return;
            tabbed.CurrentPage = page;            
        }

        /// <summary>
        /// Skips messages for other tasks by comparing nullable IDs. It returns once the add has
        /// been queued; the add itself runs later on the main thread.
        /// </summary>
        public async Task OnGetNewMessage(ChatMessage message)
        {
            if (message.TASK_ID != Task?.ID) return;
            // The add runs on the main thread because the message may arrive from a background
            // thread and the task's messages are bound to the UI (Messages holds them once InitChat
            // saw the task real; before that it is null).
            Device.BeginInvokeOnMainThread(() =>
            {
                // Contains uses ChatMessage equality, so a message that is delivered twice is
                // added only once, but it is still broadcast each time.
                if (!Task.Messages.Contains(message)) Task.Messages.Add(message);
                MessagingCenter.Send(new AddChatMessageByMeMessage() { ChatMessage = message }, "AddChatMessageByMeMessage");
            });
        }

        #region Send Message

        /// <summary>
        /// Returns null in two cases: when capture fails, after the error has been shown, and when
        /// no image bytes come back. Otherwise it returns an image message stamped with the current
        /// time, the user and the task ID. The loading indicator is hidden here on the success and
        /// empty paths, and again by each caller.
        /// </summary>
        public async Task<ChatMessage> GetImageChatMessage(bool fromGallery)
        {
            byte[] imageData = null;
            try
            {                
                // fromGallery is passed for both of the two middle flags, together with the values
                // 1600 and 70.
                imageData = await GetPhotoBytes(false, fromGallery, fromGallery, 1600, 70);
            }
            catch (Exception e)
            {
                App.Dbg(e, true);
                await _dialog.ShowError(e.Message);
                return null;
            }
            if (imageData == null)
            {
                await _dialog.HideLoading();
                return null;
            }
            await _dialog.HideLoading();
            return new ChatMessage
            {
                CREATE_DATE = DateTime.Now,
                USERID = _aisService.GetUserId(),
                Bytes = imageData,
                ContentType = ChatMessageContentType.Image,
                TASK_ID = Task.ID
            };
        }

        /// <summary>
        /// Returns null when picking is cancelled, when the file has no data, or when it has no
        /// file name. For example, a zero-length file is dropped before any message is built.
        /// </summary>
        public async Task<ChatMessage> GetFileChatMessage()
        {
            FileData file = await FileHelper.PickFile();
            if (file == null)
                return null;
            if (file.DataArray == null || file.DataArray.Length == 0)
                return null;
            if (string.IsNullOrEmpty(file.FileName))
                return null;

            return new ChatMessage
            {
                CREATE_DATE = DateTime.Now,
                USERID = _aisService.GetUserId(),
                Bytes = file.DataArray,
                Filename = file.FileName,
                ContentType = ChatMessageContentType.File,
                TASK_ID = Task.ID
            };
        }

        /// <summary>
        /// The three media send commands share one sequence: hide the keyboard, build the message,
        /// hide loading, stop on null, clear OutGoingText, add to Messages, broadcast, and send.
        /// Any typed text is discarded even though it is not part of a file message.
        /// </summary>
        public Command SendFileMessageCommand
            => new Command(async () =>
            {
                DependencyService.Get<IKeyboardService>().HideKeyboard();
                ChatMessage message = await GetFileChatMessage();
                await _dialog.HideLoading();
                if (message == null)
                    return;

                OutGoingText = string.Empty;
                Messages.Add(message);

                MessagingCenter.Send(new AddChatMessageByMeMessage() { ChatMessage = message }, "AddChatMessageByMeMessage");

                App.Dbg("### sending chat message...");
                await SendChatMessageToServer(message);
                App.Dbg("### chat message sended !");
            });

        /// <summary>
        /// Camera variant: GetImageChatMessage(false) captures a new photo instead of picking one.
        /// </summary>
        public Command SendCameraMessageCommand
            => new Command(async () =>
            {
                DependencyService.Get<IKeyboardService>().HideKeyboard();
                ChatMessage message = await GetImageChatMessage(false);
                await _dialog.HideLoading();
                if (message == null)
                    return;
                
                OutGoingText = string.Empty;
                Messages.Add(message);

                MessagingCenter.Send(new AddChatMessageByMeMessage() { ChatMessage = message }, "AddChatMessageByMeMessage");

                App.Dbg("### sending chat message...");
                await SendChatMessageToServer(message);
                App.Dbg("### chat message sended !");
            });

        /// <summary>
        /// Gallery variant: GetImageChatMessage(true) takes the image from the gallery.
        /// </summary>
        public Command SendGalleryMessageCommand
            => new Command(async () =>
            {
                DependencyService.Get<IKeyboardService>().HideKeyboard();
                ChatMessage message = await GetImageChatMessage(true);
                await _dialog.HideLoading();
                if (message == null)
                    return;

                OutGoingText = string.Empty;
                Messages.Add(message);

                MessagingCenter.Send(new AddChatMessageByMeMessage() { ChatMessage = message }, "AddChatMessageByMeMessage");

                App.Dbg("### sending chat message...");
                await SendChatMessageToServer(message);
                App.Dbg("### chat message sended !");
            });


        /// <summary>
        /// Moves the message from Sending to Sended, then caches it against the task. A null task
        /// ID is sent as 0.
        /// </summary>
        public async Task SendChatMessageToServer(ChatMessage mess)
        {
            try
            {
                mess.SetState(ChatMessageState.Sending);
                App.Dbg("begin SendTaskMessage");
                await _aisService.SendTaskMessage(Task.ID ?? 0, mess);
                App.Dbg("end SendTaskMessage");
                mess.SetState(ChatMessageState.Sended);

                // The cache save sits inside the try, so an exception here also lands in the catch
                // and sets SendError, even after the server call has returned.
                await _cache.SaveTaskMessage(Task, mess);
            }
            catch (Exception e)
            {
                // On any failure the message keeps its error text in SEND_ERROR and shows
                // SendError, and the user sees a dialog; nothing is rethrown.
                mess.SetState(ChatMessageState.SendError);
                mess.SEND_ERROR = e.Message;
                App.Dbg(e, true);
                await _dialog.ShowError("Ошибка отправки сообщения: " + e.Message);
            }
        }

        public Command SendMessageCommand
            => new Command(async () =>
            {
                // Hiding the keyboard is queued on the main thread and does not hold up the rest
                // of the command.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IKeyboardService>().HideKeyboard();
                });

                // IsNullOrWhiteSpace already covers empty and null, so text made only of spaces is
                // never sent.
                if (string.IsNullOrEmpty(OutGoingText) || string.IsNullOrWhiteSpace(OutGoingText))
                    return;

                // The message captures OutGoingText before the next step clears the entry.
                ChatMessage message = new ChatMessage
                {
                    CREATE_DATE = DateTime.Now,
                    USERID = _aisService.GetUserId(),
                    Text = OutGoingText,
                    ContentType = ChatMessageContentType.Text,
                    TASK_ID = Task.ID
                };
                OutGoingText = string.Empty;
                Messages.Add(message);

                MessagingCenter.Send(new AddChatMessageByMeMessage() { ChatMessage = message }, "AddChatMessageByMeMessage");

                App.Dbg("### sending chat message...");
                await SendChatMessageToServer(message);
                App.Dbg("### chat message sended !");
            });

        /// <summary>
        /// Runs on the thread pool and is not awaited. It saves every message in Messages one after
        /// another, so Messages must be non-null.
        /// </summary>
        public void SaveAllMesaggesToCache()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                foreach (var message in Messages)
                {
                    await _cache.SaveTaskMessage(Task, message);
                }
            });
        }

        /// <summary>
        /// Falls back to Task.Messages when Messages is null, as for a task that is not real. It
        /// saves only incoming messages that have an ID not in ViewedMessages. For example,
        /// incoming IDs 5 and 6 with viewed {5} save only 6.
        /// </summary>
        public void SaveNewMesaggesToCache()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                foreach (var message in Messages ?? Task.Messages)
                {
                    if (message.IsIncoming)
                    {
                        if (message.ID != null)
                        {
                            if (!ViewedMessages.Contains((int) message.ID))
                            {
                                await _cache.SaveTaskMessage(Task, message);
                            }
                        }
                    }
                }
            });
        }

        #endregion


        #region Пользовательские словари

        /// <summary>
        /// Display names for the five pickers, built from the matching DT_DCT lists in the same
        /// order, so position i names entry i.
        /// </summary>
        private List<string> _BLANKTYPES;
        private List<string> _CATEGORYS;
        private List<string> _DELEGATTYPES;
        private List<string> _ISSUEREASONS;
        private List<string> _OPERATIONTYPES;

        /// <summary>
        /// Each list setter also raises its _Exists partner, so bindings that depend on "has
        /// entries" update together with the list.
        /// </summary>
        public List<string> BLANKTYPES
        {
            get { return _BLANKTYPES; }
            set
            {
                if (Equals(BLANKTYPES, value))
                    return;

                _BLANKTYPES = value;
                RaisePropertyChanged("BLANKTYPES_Exists");
                RaisePropertyChanged();
            }
        }

        public List<string> CATEGORYS
        {
            get { return _CATEGORYS; }
            set
            {
                if (Equals(CATEGORYS, value))
                    return;

                _CATEGORYS = value;
                RaisePropertyChanged("CATEGORYS_Exists");
                RaisePropertyChanged();
            }
        }

        public List<string> DELEGATTYPES
        {
            get { return _DELEGATTYPES; }
            set
            {
                if (Equals(DELEGATTYPES, value))
                    return;

                _DELEGATTYPES = value;
                RaisePropertyChanged("DELEGATTYPES_Exists");
                RaisePropertyChanged();
            }
        }

        public List<string> ISSUEREASONS
        {
            get { return _ISSUEREASONS; }
            set
            {
                if (Equals(ISSUEREASONS, value))
                    return;

                _ISSUEREASONS = value;
                RaisePropertyChanged("ISSUEREASONS_Exists");
                RaisePropertyChanged();
            }
        }

        public List<string> OPERATIONTYPES
        {
            get { return _OPERATIONTYPES; }
            set
            {
                if (Equals(OPERATIONTYPES, value))
                    return;

                _OPERATIONTYPES = value;
                RaisePropertyChanged("OPERATIONTYPES_Exists");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// False for both a null list and an empty one.
        /// </summary>
        public bool BLANKTYPES_Exists => BLANKTYPES != null && BLANKTYPES.Any();
        public bool CATEGORYS_Exists => CATEGORYS != null && CATEGORYS.Any();
        public bool DELEGATTYPES_Exists => DELEGATTYPES != null && DELEGATTYPES.Any();
        public bool ISSUEREASONS_Exists => ISSUEREASONS != null && ISSUEREASONS.Any();
        public bool OPERATIONTYPES_Exists => OPERATIONTYPES != null && OPERATIONTYPES.Any();

        /// <summary>
        /// Dictionary rows taken from the login result. A picker index maps to the row at the same
        /// position, and from there to its ID and VISIBILITY tags.
        /// </summary>
        public List<DictObject> DT_DCT_BLANKTYPE;
        public List<DictObject> DT_DCT_CATEGORY;
        public List<DictObject> DT_DCT_DELEGATTYPE;
        public List<DictObject> DT_DCT_ISSUEREASON;
        public List<DictObject> DT_DCT_OPERATIONTYPE;


        /// <summary>
        /// Checks the selected position in the blank-type list, not the row ID. Its change is
        /// raised from the BLANKTYPES_SelectedIndex setter.
        /// </summary>
        public bool IsVsVisible => BLANKTYPES_SelectedIndex == 1 || BLANKTYPES_SelectedIndex == 2;

        /// <summary>
        /// The questionnaire category in use: the scenario's first Cat, or a new one that Init
        /// creates and adds when the scenario has none.
        /// </summary>
        private Cat _cat;
        public Cat Cat
        {
            get { return _cat; }
            set
            {
                if (Equals(_cat, value)) return;
                _cat = value;
                RaisePropertyChanged();
            }
        }

        #endregion
        /// <summary>
        /// -1 means nothing is selected; the setter also raises IsVsVisible, which depends on this
        /// index.
        /// </summary>
        private int _BLANKTYPES_SelectedIndex = -1;
        public int BLANKTYPES_SelectedIndex
        {
            get { return _BLANKTYPES_SelectedIndex; }
            set
            {
                if (_BLANKTYPES_SelectedIndex == value) return;

                _BLANKTYPES_SelectedIndex = value;
                RaisePropertyChanged("IsVsVisible");
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The remaining four indexes follow the same rule: -1 means no selection.
        /// </summary>
        private int _CATEGORYS_SelectedIndex = -1;
        public int CATEGORYS_SelectedIndex
        {
            get { return _CATEGORYS_SelectedIndex; }
            set
            {
                if (_CATEGORYS_SelectedIndex == value) return;

                _CATEGORYS_SelectedIndex = value;
                RaisePropertyChanged();
            }
        }

        private int _DELEGATTYPES_SelectedIndex = -1;
        public int DELEGATTYPES_SelectedIndex
        {
            get { return _DELEGATTYPES_SelectedIndex; }
            set
            {
                if (_DELEGATTYPES_SelectedIndex == value) return;

                _DELEGATTYPES_SelectedIndex = value;
                RaisePropertyChanged();
            }
        }

        private int _ISSUEREASONS_SelectedIndex = -1;
        public int ISSUEREASONS_SelectedIndex
        {
            get { return _ISSUEREASONS_SelectedIndex; }
            set
            {
                if (_ISSUEREASONS_SelectedIndex == value) return;

                _ISSUEREASONS_SelectedIndex = value;
                RaisePropertyChanged();
            }
        }

        private int _OPERATIONTYPES_SelectedIndex = -1;
        public int OPERATIONTYPES_SelectedIndex
        {
            get { return _OPERATIONTYPES_SelectedIndex; }
            set
            {
                if (_OPERATIONTYPES_SelectedIndex == value) return;

                _OPERATIONTYPES_SelectedIndex = value;
                RaisePropertyChanged();
            }
        }
        #region photos

        /// <summary>
        /// Photos can be filled, replaced or cleared only while the task is still in the New state.
        /// </summary>
        public bool CanContinueWork()
        {
            return Task.State == DocTaskState.New;
        }
        /// <summary>
        /// Creates an editable image and works on it on a background thread. Images with a width or
        /// height of 0 or 1 throw before any resize. The image is disposed when the using block
        /// ends, after the JPEG bytes have been taken.
        /// </summary>
        public async Task<byte[]> ResizeBytes(byte[] imageData, int maxSize = 1600, int quality = 100)
        {
            byte[] resBytes = null;
            using (IEditableImage image = await CrossImageEdit.Current.CreateImageAsync(imageData))
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    App.Dbg($"size = {image.Width} x {image.Height}");

                    if (image.Width == 0 || image.Height == 0 || image.Width == 1 || image.Height == 1)
                    {
                        throw new Exception("Пустое фото !");
                    }

                    image.Resize(maxSize);

                    App.Dbg($"newSize = {image.Width} x {image.Height}");

                    resBytes = image.ToJpeg(quality);
                });
            }
            return resBytes;
        }
        /// <summary>
        /// Writes into img and returns nothing. Images with a width or height of 0 or 1 throw. The
        /// full-size JPEG goes into ResizedBytes first.
        /// </summary>
        public async Task FillPhotoBytesNew(DocPhoto img, byte[] imageData, int maxSize = 1600, int maxThumbSize = 128, int quality = 100, bool fillThumb = false)
        {
            Stopwatch sw = Stopwatch.StartNew();
            using (IEditableImage image = await CrossImageEdit.Current.CreateImageAsync(imageData))
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    App.Dbg($"size = {image.Width} x {image.Height}");

                    if (image.Width == 0 || image.Height == 0 || image.Width == 1 || image.Height == 1)
                    {
                        throw new Exception("Пустое фото !");
                    }

                    image.Resize(maxSize);

                    App.Dbg("resize 1 = " + sw.StopAndGet());

                    App.Dbg($"newSize = {image.Width} x {image.Height}");

                    img.ResizedBytes = image.ToJpeg(quality);

                    // The thumbnail is made by resizing the same image a second time, so it comes
                    // from the already-resized version. The stopwatch restarts to time only this
                    // step.
                    if (fillThumb)
                    {

                        sw = Stopwatch.StartNew();
                        image.Resize(maxThumbSize);
                        App.Dbg("resize 2 = " + sw.StopAndGet());

                        img.ThumbBytes = image.ToJpeg(quality);
                    }
                });
            }
        }

        #endregion

        //verification part

        #region анкета

        public async Task<DocPhoto> FillPhoto(DocPhoto photo, bool doNew, bool fillThumbBytes)
        {            
            DocPhoto img;
            try
            {                
                var imageData = await GetPhotoBytes(false, true, false, 0, 100);
                if (imageData == null)
                {
                    await _dialog.HideLoading();
                    return photo;
                }

                img = new DocPhoto { };
                if (!doNew)
                {
                    img = photo;
                }

                try
                {
                    var swTest = Stopwatch.StartNew();
                    await FillPhotoBytesNew(img, imageData, 1600, 128, 70, fillThumbBytes);
                    App.Dbg("FillPhotoBytesNew = " + swTest.StopAndGet());
                }
                catch(Exception e)
                {
                    await _dialog.ShowError("Ошибка преобраования фото: " + e.Message);
                    // A conversion failure returns before the photo is saved to the cache or given
                    // a date.
                    return img;
                }

                
                img.CREATE_DATE = DateTime.Now;

                // Resets the category's RealPhotosCount to zero each time a photo is filled.
                Cat.RealPhotosCount = 0;

                App.Dbg("# Do permission location");                
                var resLocationPermission = await Funcs.AskPermission(Permission.Location, "Приложению нужны разрешения на получение местоположения !");
                App.Dbg($"res = {resLocationPermission}");

                // The location is requested only when permission is granted and the service
                // reports location as both available and enabled. Otherwise the photo is saved
                // without a position.
                if (resLocationPermission && _aisService.IsLocationAvailable() && _aisService.IsLocationEnabled())
                {
                    img.IsPositionGetting = true;
                    // Not awaited: the photo is saved right away by the next step, then saved
                    // again once the background position arrives and IsPositionGetted is set.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        Position position = await Funcs.GetCurrentPosition(30000);
                        img.Position = position;
                        img.IsPositionGetted = true;
                        await _cache.SavePhoto(img);
                    });
                }

                await _cache.SavePhoto(img);

                RaisePropertyChanged("CatIsAnyAndHasRealPhotos");

                await _dialog.HideLoading();
                return img;
            }
            catch (Exception e)
            {
                await _dialog.ShowError("Ошибка получения фото: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns -1 for a null list or a null ID. It also returns -1 when no row matches, because
        /// FirstOrDefault yields null and IndexOf(null) finds nothing. For example, IDs [10, 20,
        /// 30] and value 20 give 1.
        /// </summary>
        public int GetIndexById(List<DictObject> dict, int? value)
        {
            if (dict == null)
                return -1;

            return value == null ? -1 : dict.IndexOf(dict.FirstOrDefault(t => t.ID == value));
        }

        /// <summary>
        /// The inverse of GetIndexById: -1 gives null, and index 2 over IDs [10, 20, 30] gives 30.
        /// Any other index outside the list throws.
        /// </summary>
        public int? GetIdByIndex(List<DictObject> dict, int idx)
        {
            return idx == -1 ? (int?)null : dict[idx].ID;
        }

        /// <summary>
        /// Runs before SetMyPropertyChanged has attached its handler, so setting these indexes here
        /// does not write IDs back into PlcParams.
        /// </summary>
        public void InitIndexes()
        {
            BLANKTYPES_SelectedIndex = GetIndexById(DT_DCT_BLANKTYPE, Task.PlcParams.BLANKTYPEID);
            CATEGORYS_SelectedIndex = GetIndexById(DT_DCT_CATEGORY, Task.PlcParams.CATEGORYID);
            DELEGATTYPES_SelectedIndex = GetIndexById(DT_DCT_DELEGATTYPE, Task.PlcParams.DELEGATTYPEID);
            ISSUEREASONS_SelectedIndex = GetIndexById(DT_DCT_ISSUEREASON, Task.PlcParams.ISSUEREASONID);
            OPERATIONTYPES_SelectedIndex = GetIndexById(DT_DCT_OPERATIONTYPE, Task.PlcParams.OPERATIONTYPEID);
        }

        /// <summary>
        /// Each call attaches another handler, so it should run only once per page model. A
        /// selected index is written back to PlcParams as the row ID; for example, index 1 over
        /// category IDs [10, 20] stores 20.
        /// </summary>
        public void SetMyPropertyChanged()
        {
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "BLANKTYPES_SelectedIndex":
                        // Negative indexes return early, so clearing a picker leaves the stored ID
                        // as it was.
                        if (BLANKTYPES_SelectedIndex < 0)
                            return;

                        Task.PlcParams.BLANKTYPEID = GetIdByIndex(DT_DCT_BLANKTYPE, BLANKTYPES_SelectedIndex);
                        break;
                    case "CATEGORYS_SelectedIndex":
                        if (CATEGORYS_SelectedIndex < 0)
                            return;

                        Task.PlcParams.CATEGORYID = GetIdByIndex(DT_DCT_CATEGORY, CATEGORYS_SelectedIndex);
                        break;
                    case "DELEGATTYPES_SelectedIndex":
                        if (DELEGATTYPES_SelectedIndex < 0)
                            return;

                        Task.PlcParams.DELEGATTYPEID = GetIdByIndex(DT_DCT_DELEGATTYPE, DELEGATTYPES_SelectedIndex);
                        break;
                    case "ISSUEREASONS_SelectedIndex":
                        if (ISSUEREASONS_SelectedIndex < 0)
                            return;

                        Task.PlcParams.ISSUEREASONID = GetIdByIndex(DT_DCT_ISSUEREASON, ISSUEREASONS_SelectedIndex);
                        break;
                    case "OPERATIONTYPES_SelectedIndex":
                        if (OPERATIONTYPES_SelectedIndex < 0)
                            return;

                        Task.PlcParams.OPERATIONTYPEID = GetIdByIndex(DT_DCT_OPERATIONTYPE, OPERATIONTYPES_SelectedIndex);
                        break;
                }
            };
        }

        /// <summary>
        /// Async void. The chat is set up first, then the dictionaries, indexes and write-back
        /// handler in that order. The photo list's taps are hooked by the control name "lv".
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            await InitChat();
            MessagingCenter.Subscribe<DevModeChangedMessage>(this, "DevModeChangedMessage", (message) =>
            {
                RaisePropertyChanged("DevMode");

            });

            FillDicts();
            InitIndexes();
            SetMyPropertyChanged();

            CurrentPage.FindByName<ListView>("lv").ItemTapped += OnItemTapped;
            #region props
            var steps = _aisService.GetLoginResult().receiveInfo.Steps;

            // Reuses the first Cat when the scenario has one; otherwise it creates a Cat linked to
            // the task and adds it to the scenario.
            if (!Task.SCENARIO.Cats.Any())
            {
                Cat = new Cat();
                Cat.Task = Task;
                Task.SCENARIO.Cats.Add(Cat);
            }
            else
            {
                Cat = Task.SCENARIO.Cats[0];
            }

            // Steps are copied from the login result only when the Cat has none yet, so steps the
            // Cat already holds are kept.
            if (!Cat.Steps.Any())
            {
                foreach (var step in steps)
                {
                    Cat.Steps.Add(step);
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the VISIBILITY string of the row with the given ID, or null when no row matches.
        /// </summary>
        public string GetDictVisibility(List<DictObject> dict, int? value)
        {
            return dict.FirstOrDefault(o => o.ID == value)?.VISIBILITY;
        }

        /// <summary>
        /// Splits on commas without trimming, so "A,B" gives ["A", "B"] but "A, B" gives ["A", "
        /// B"].
        /// </summary>
        public string[] GetDictVisibilityList(List<DictObject> dict, int? value)
        {
            return GetDictVisibility(dict, value).Split(',');
        }



        /// <summary>
        /// Gathers the tags of every selected dictionary row and removes duplicates. For example, a
        /// blank type with "A,B" and a category with "B,C" give A, B, C. When PlcParams reports its
        /// dictionaries as empty, it returns an empty list.
        /// </summary>
        public List<string> GetAllDictVisibilities()
        {
            var resList = new List<string>();

            if (Task.PlcParams.IsDictsEmpty()) return resList;

            if (Task.PlcParams.BLANKTYPEID != null)
            {
                var list = GetDictVisibilityList(DT_DCT_BLANKTYPE, Task.PlcParams.BLANKTYPEID);
                resList.AddRange(list);
            }
            if (Task.PlcParams.CATEGORYID != null)
            {
                var list = GetDictVisibilityList(DT_DCT_CATEGORY, Task.PlcParams.CATEGORYID);
                resList.AddRange(list);
            }
            if (Task.PlcParams.DELEGATTYPEID != null)
            {
                var list = GetDictVisibilityList(DT_DCT_DELEGATTYPE, Task.PlcParams.DELEGATTYPEID);
                resList.AddRange(list);
            }
            if (Task.PlcParams.ISSUEREASONID != null)
            {
                var list = GetDictVisibilityList(DT_DCT_ISSUEREASON, Task.PlcParams.ISSUEREASONID);
                resList.AddRange(list);
            }
            if (Task.PlcParams.OPERATIONTYPEID != null)
            {
                var list = GetDictVisibilityList(DT_DCT_OPERATIONTYPE, Task.PlcParams.OPERATIONTYPEID);
                resList.AddRange(list);
            }

            return resList.Distinct().ToList();
        }

        /// <summary>
        /// Adds or removes one photo slot per step. A step tagged "*" always keeps its slot. Any
        /// other step keeps or gains a slot only when one of its tags matches a selected dictionary
        /// tag; for example, "B,D" against A, B, C matches on B.
        /// </summary>
        public void ReSetTaskPhotos()
        {
            var dictVisibilities = GetAllDictVisibilities();
            if (Task.PlcParams.IsDictsEmpty())
                return;

            int changedSlots = 0;

            foreach (var step in Cat.Steps)
            {
                // Tags are matched exactly, with no trimming, so the spacing in a VISIBILITY
                // string matters.
                var stepVisibilities = step.VISIBILITY.Split(',');
                var photo = Cat.Photos.FirstOrDefault(p => p.StepID == step.ID);

                if (stepVisibilities.Contains("*"))
                {
                    if (photo == null)
                    {
                        photo = new DocPhoto();
                        Cat.AddPhoto(photo, step);
                        changedSlots++;
                    }
                }
                else
                {
                    bool show = false;
                    foreach (var visibilityStr in stepVisibilities)
                    {
                        if (dictVisibilities.Contains(visibilityStr))
                        {
                            show = true;
                            break;
                        }
                    }

                    if (show)
                    {
                        if (photo == null)
                        {
                            photo = new DocPhoto();
                            Cat.AddPhoto(photo, step);
                            changedSlots++;
                        }
                    }
                    else
                    {
                        if (photo != null)
                        {
                            // Removal goes by step name, while the lookup above goes by step ID.
                            Cat.DeletePhotosByStepName(step.NAME);
                            changedSlots++;
                        }
                    }
                }
            }

            // After any change, Photos is refilled in place, sorted by step ORDER_NUM. Keeping the
            // same collection instance means bindings to it stay attached.
            if (changedSlots > 0)
            {
                var sortedList = Cat.Photos.OrderBy(photo => photo.Step.ORDER_NUM).ToList();

                Cat.Photos.Clear();
                foreach (var photo in sortedList)
                {
                    Cat.Photos.Add(photo);
                }
            }
        }

        /// <summary>
        /// Keeps the row order, which is what lets picker positions line up with the DT_DCT lists.
        /// </summary>
        List<string> GetNamesFromDict(List<DictObject> dict)
        {
            return dict.Select(row => row.NAME).ToList();
        }

        /// <summary>
        /// Each dictionary comes from the login result. When one is null, its names list is not
        /// assigned, and its _Exists value stays false unless a list was set earlier.
        /// </summary>
        public void FillDicts()
        {
            DT_DCT_BLANKTYPE = _aisService.GetLoginResult().receiveInfo.DT_DCT_BLANKTYPE;
            if (DT_DCT_BLANKTYPE != null)
            {
                BLANKTYPES = GetNamesFromDict(DT_DCT_BLANKTYPE);
            }
            DT_DCT_CATEGORY = _aisService.GetLoginResult().receiveInfo.DT_DCT_CATEGORY;
            if (DT_DCT_CATEGORY != null)
            {
                CATEGORYS = GetNamesFromDict(DT_DCT_CATEGORY);
            }
            DT_DCT_DELEGATTYPE = _aisService.GetLoginResult().receiveInfo.DT_DCT_DELEGATTYPE;
            if (DT_DCT_DELEGATTYPE != null)
            {
                DELEGATTYPES = GetNamesFromDict(DT_DCT_DELEGATTYPE);
            }
            DT_DCT_ISSUEREASON = _aisService.GetLoginResult().receiveInfo.DT_DCT_ISSUEREASON;
            if (DT_DCT_ISSUEREASON != null)
            {
                ISSUEREASONS = GetNamesFromDict(DT_DCT_ISSUEREASON);
            }
            DT_DCT_OPERATIONTYPE = _aisService.GetLoginResult().receiveInfo.DT_DCT_OPERATIONTYPE;
            if (DT_DCT_OPERATIONTYPE != null)
            {
                OPERATIONTYPES = GetNamesFromDict(DT_DCT_OPERATIONTYPE);
            }
        } //fills via server response

        #endregion


        /// <summary>
        /// Clears the selection so the tapped row does not stay selected. An empty photo slot goes
        /// straight to capture, and only while the task is New; any other slot gets the action
        /// menu.
        /// </summary>
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            var img = (DocPhoto)e.Item;

            //---------------------- if photo empty fill it and return
            if (img.IsEmpty)
            {
                if (!CanContinueWork())
                    return;

                try
                {
                    img = await FillPhoto(img, false, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    await _dialog.ShowError("Ошибка получения фото: " + ex.Message);
                }

                return;
            }

            //---------------------- menu
            string STR_CANCEL = "Отмена";
            string STR_OPEN = "Открыть";
            string STR_REPLACE = "Заменить";
            string STR_CLEAR = "Очистить";

            var canContinue = CanContinueWork();

            // A New task gets Open, Replace and Clear in an action sheet. Any other task gets only
            // Open, which is chosen without asking.
            string[] menu = new string[canContinue ? 3 : 1];
            menu[0] = STR_OPEN;
            if (canContinue)
            {
                menu[1] = STR_REPLACE;
                menu[2] = STR_CLEAR;
            }


            string res = string.Empty;

            if (menu.Length > 1)
            {
                res = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Выберите действие",
                                                                                  STR_CANCEL,
                                                                                  null, null, menu);
            }
            else
            {
                res = menu[0];
            }

            App.Dbg(res);

            // Cancel or an unmatched result does nothing; otherwise exactly one of the following
            // branches runs.
            if (res == STR_CANCEL)
            {
                return;
            }
            
            if (res == STR_OPEN)
            {
                await ShowImage(img);
            }
            
            if (res == STR_REPLACE)
            {
                App.Dbg("ReplaceCommand: StepName = " + img.StepName);
                try
                {
                    await FillPhoto(img, false, true);
                }
                catch (Exception ex)
                {
                    App.Dbg(ex.Message);
                    await _dialog.ShowError("error FillPhoto: " + ex);
                    return;
                }                
            }
            
            if (res == STR_CLEAR)
            {
                App.Dbg("RemoveCommand: StepName = " + img.StepName);
                await ClearPhoto(img);
            }
        }

        /// <summary>
        /// Drops both byte arrays and removes the photo from the cache. The DocPhoto itself stays
        /// in Cat.Photos as an empty slot.
        /// </summary>
        public async Task ClearPhoto(DocPhoto photo)
        {
            photo.ResizedBytes = null;
            photo.ThumbBytes = null;
            await _cache.RemovePhoto(photo, false);
        }
    }
}
