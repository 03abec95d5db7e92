/*
 * Code-behind for a chat message list that links the page's lifecycle to MessagingCenter
 * subscriptions, marks incoming messages as viewed as they scroll into view, and reacts to taps on
 * messages. OnAppearing subscribes, sets IsShowing and, after a 300 ms delay, re-raises appearing
 * on cells that are already laid out; on the page's first showing it also asks a NewTaskPageModel
 * to scroll to the last message. OnDisappearing clears IsShowing and unsubscribes. IsShowing gates
 * MessagesListView_OnItemAppearing, so messages are only marked viewed while the page is on
 * screen. Taps branch by message kind: images and files are displayed or opened, and text offers a
 * copy action.
 */
using FreshMvvm;
using LorbeRo.PageModels;
using LorbeRo.Services;
using LorbeRo.Models.ChatModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TaltaRex;
using TaltaRex.Models.TaskModels;
using TaltaRex.Services;
using LorbeRo.Messages;

namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
        /// <summary>
        /// Resolved from the FreshIOC container when the page is constructed, so IAisService must
        /// be registered before any ChatPage is created.
        /// </summary>
        IAisService ais = FreshIOC.Container.Resolve<IAisService>();

        private bool _isSubscribed;
        private bool _isShowing;
        private bool _wasShowed;
        private bool _isMessageTyping;

        /// <summary>
        /// Each of these properties raises PropertyChanged only when the value actually changes, so
        /// bindings are not notified on repeated assignments of the same value.
        /// </summary>
        public bool IsSubscribed
        {
            get => _isSubscribed;
            set
            {
                if (_isSubscribed == value)
                    return;

                _isSubscribed = value;
                OnPropertyChanged(nameof(IsSubscribed));
            }
        }

        public bool IsShowing
        {
            get => _isShowing;
            set
            {
                if (_isShowing == value)
                    return;

                _isShowing = value;
                OnPropertyChanged(nameof(IsShowing));
            }
        }

        public bool WasShowed
        {
            get => _wasShowed;
            set
            {
                if (_wasShowed == value)
                    return;

                _wasShowed = value;
                OnPropertyChanged(nameof(WasShowed));
            }
        }

        public bool IsMessageTyping
        {
            get => _isMessageTyping;
            set
            {
                if (_isMessageTyping == value)
                    return;

                _isMessageTyping = value;
                OnPropertyChanged(nameof(IsMessageTyping));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps both message handlers
            // active only while the page is shown.
            Subscribe();

            App.Dbg("##### ChatPage OnAppearing");

            IsShowing = true;

            // The callback returns false, so the timer fires once, 300 ms after appearing, giving
            // the list time to lay out its cells.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                AppearVisibleMessages();
                if (!WasShowed)
                {
                    var currentPageModel = Base.Current.CurrentPageModel;

                    // An exact type comparison is used, so a subclass of NewTaskPageModel does not
                    // trigger the scroll.
                    if ((currentPageModel != null) && (currentPageModel.GetType() == typeof(NewTaskPageModel)))
                    {
                        (currentPageModel as NewTaskPageModel)?.ScrollToLastMessage();
                    }
                }
                // Set after the first run, so the scroll to the last message happens only on the
                // first showing of this page instance, not on later returns to it.
                WasShowed = true;

                return false;
            });
        }

        public void AppearVisibleMessages()
        {
            var items = MessagesListView.TemplatedItems;
            if (items == null || !items.Any())
                return;

            foreach (Cell item in items)
            {
                var cell = item as ViewCell;
                // A view's Width is -1 until it has been laid out, so cells that are not yet
                // measured are skipped and only laid-out cells get SendAppearing, which in turn
                // drives the viewed-marking in MessagesListView_OnItemAppearing.
                if (cell == null || Math.Truncate(cell.View.Width) == -1)
                    continue;

                item.SendAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            App.Dbg("##### ChatPage OnDisappearing");
            IsShowing = false;

            UnSubscribe();

            base.OnDisappearing();
        }

        public void ScrollToMessage(ChatMessage message)
        {
            App.Dbg($"### ScrollTo message: id = {message.ID}, contentType = {message.ContentType}");
            MessagesListView.ScrollTo(message, ScrollToPosition.Start, false);
        }

        public ChatPage()
        {
            InitializeComponent();
        }

        private async void MessagesListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Taps are ignored while the message entry has focus.
            if (MsgEntry.IsFocused)
                return;

            var msg = (ChatMessage)e.Item;

            var dlg = FreshIOC.Container.Resolve<IDialogService>();

            App.Dbg($"Message tapped. id = {msg.ID}. contentType = {msg.ContentType}");

            if (msg.IsImage)
            {
                App.Dbg("IsImage");
                if (msg.Bytes == null || msg.Bytes.Length == 0)
                {
                    await dlg.ShowError("Пустое изображение !");
                    return;
                }

                try
                {
                    // Uses the platform image viewer popup when one is registered, and otherwise
                    // pushes PhotoPageModel with the bytes and an empty string.
                    if (DependencyService.Get<IImageViewer>() != null)
                        DependencyService.Get<IImageViewer>().ShowImage(msg.Bytes); //show in popup
                    else
                        await Base.Current.CurrentPageModel.CoreMethods.PushPageModel<PhotoPageModel>(new Tuple<byte[], string>(msg.Bytes, "")); //show in new page
                }
                catch (Exception ex)
                {
                    App.Dbg($"Ошибка открытия изображения: {ex.Message}");
                    await dlg.ShowError("Ошибка открытия изображения: " + ex.Message);
                    return;
                }

            }
            else if (msg.IsFile)
            {
                App.Dbg("IsFile");
                App.Dbg($"msg.Bytes.Length = {msg.Bytes.Length}. msg.Filename = {msg.Filename}");

                // On iOS, files are always shown as images. On other platforms the confirm dialog
                // decides; because of short-circuiting, the dialog is shown only when not on iOS.
                bool lv_open_as_image = Device.RuntimePlatform == Device.iOS;

                // Declining the dialog opens the file with the file picker plugin, while
                // confirming it takes the image branch below.
                if (!lv_open_as_image && ! await dlg.ConfirmAsync("Внимание !", "Открыть как и картинку ?", "OK", "Отмена"))
                {
                    Plugin.FilePicker.Abstractions.FileData fd = new Plugin.FilePicker.Abstractions.FileData();
                    fd.DataArray = msg.Bytes;
                    fd.FileName = Path.GetFileName(msg.Filename);

                    try
                    {
                        Plugin.FilePicker.CrossFilePicker.Current.OpenFile(fd);
                    }
                    catch (Exception ex)
                    {
                        App.Dbg($"Ошибка открытия файла: {ex.Message}");
                        await dlg.ShowError("Ошибка открытия файла: " + ex.Message);
                        return;
                    }
                }
                else
                {
                    // Only the file name part of msg.Filename is kept, so the file is always
                    // written directly into the personal folder. WriteAllBytes overwrites an
                    // existing file of the same name.
                    var lv_file_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetFileName(msg.Filename));
                    App.Dbg($"fileName = {lv_file_name}");
                    File.WriteAllBytes(lv_file_name, msg.Bytes);

                    DependencyService.Get<IImageViewer>().ShowImage(lv_file_name);

                }
            }
            else // текст
            {
                App.Dbg("IsText");
                var STR_CANCEL = "Отмена";
                var STR_TEXT_COPY = "Скопировать";
                // ActionSheetAsync returns the text of the tapped button, which is why the result
                // is compared against the same string constants.
                var result = await UserDialogs.Instance.ActionSheetAsync("Выберите действие", STR_CANCEL, null, null, STR_TEXT_COPY);

                App.Dbg(result);
                if (result == STR_CANCEL)
                    return;

                if (result == STR_TEXT_COPY)
                {
                    DependencyService.Get<IClipboardService>().CopyToClipboard(msg.Text);
                }
            }
        }

        public void Subscribe()
        {
            // MessagingCenter matches on both the message type and this string key, so the sender
            // must use the same nameof key.
            MessagingCenter.Subscribe<AddChatMessageByMeMessage>(this, nameof(AddChatMessageByMeMessage), (sender) =>
            {
                if (sender.ChatMessage == null)
                    return;

                // The scroll touches the ListView, so it is marshalled to the main thread. Any
                // exception is only logged, so a failed scroll does not crash the handler.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        ScrollToMessage(sender.ChatMessage);
                    }
                    catch (Exception ex)
                    {
                        App.Dbg(ex);
                    }
                });
            });

            MessagingCenter.Subscribe<ChatScrollToLastNotViewedMessage>(this, nameof(ChatScrollToLastNotViewedMessage), (sender) =>
            {
                // Scrolls only when this page's model is a NewTaskPageModel whose task matches the
                // message's TaskId and whose chat is open.
                var model = this.GetModel() as NewTaskPageModel;
                if (model == null)
                    return;

                if (model.Task.ID == sender.TaskId)
                {
                    if (model.IsChatOpened())
                    {
                        model?.ScrollToLastMessage();
                    }
                }
            });
        }

        public void UnSubscribe()
        {
            MessagingCenter.Unsubscribe<AddChatMessageByMeMessage>(this, nameof(AddChatMessageByMeMessage));
            MessagingCenter.Unsubscribe<ChatScrollToLastNotViewedMessage>(this, nameof(ChatScrollToLastNotViewedMessage));
        }

        private void MessagesListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Prevents messages from being marked viewed while the page is not visible, since the
            // list can raise appearing events while it is hidden.
            if (!IsShowing)
                return;

            var msg = (ChatMessage)e.Item;

            if ((msg.Direction == ChatMessageDirection.Incoming) && !msg.MessageIsViewed)
            {
                // After a message is marked viewed, the owning task in the list from
                // JustGetTaskListOut raises a change for UnreadedMessagesCount so that bound
                // counters recompute; nothing is raised if no task with that ID is found.
                msg.IsViewed = true;
                var task = ais.JustGetTaskListOut().FirstOrDefault(t => t.ID == msg.TASK_ID);
                task?.RaisePropertyChanged(nameof(task.UnreadedMessagesCount));
            }
        }
    }
}
