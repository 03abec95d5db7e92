using System;
using System.Linq;
using FreshMvvm;
using Newtonsoft.Json;
using PropertyChanged;
using TaltaRex;
using Xamarin.Forms;

namespace LorbeRo.Models.ChatModels
{
    /// <summary>
    /// Message of a task's chat with the operator. Text, Bytes, Filename and ContentType are the
    /// row's TEXT, FULL_BYTES, FILENAME and TYPEID; a message made on the phone is outgoing.
    /// </summary>
    public class ChatMessage : DT_MESSAGES
    {
        private int? _TASK_ID;
        public int? TASK_ID
        {
            get { return _TASK_ID; }
            set { if (_TASK_ID == value) return; OnPropertyChanged(nameof(TASK_ID), _TASK_ID, _TASK_ID = value); }
        }

        private ChatMessageDirection _Direction = ChatMessageDirection.Outgoing;
        [JsonProperty("DIRECTION")]
        public ChatMessageDirection Direction
        {
            get { return _Direction; }
            set { if (_Direction == value) return; OnPropertyChanged(nameof(Direction), _Direction, _Direction = value); }
        }

        private ChatMessageState _State = ChatMessageState.New;
        [JsonProperty("STATE")]
        public ChatMessageState State
        {
            get { return _State; }
            set
            {
                if (_State == value) return;
                OnPropertyChanged(nameof(State), _State, _State = value);
                OnPropertyChanged(nameof(IsSending));
                OnPropertyChanged(nameof(GetBackgroundColor));
            }
        }

        private bool _IsViewed;
        public bool IsViewed
        {
            get { return _IsViewed; }
            set
            {
                if (_IsViewed == value) return;
                OnPropertyChanged(nameof(IsViewed), _IsViewed, _IsViewed = value);
                OnPropertyChanged(nameof(MessageIsViewed));
            }
        }

        private string _SEND_ERROR;
        public string SEND_ERROR
        {
            get { return _SEND_ERROR; }
            set { if (_SEND_ERROR == value) return; OnPropertyChanged(nameof(SEND_ERROR), _SEND_ERROR, _SEND_ERROR = value); }
        }

        [JsonIgnore]
        public string Text
        {
            get { return TEXT; }
            set { TEXT = value; }
        }

        [JsonIgnore]
        public byte[] Bytes
        {
            get { return FULL_BYTES; }
            set { FULL_BYTES = value; }
        }

        [JsonIgnore]
        public string Filename
        {
            get { return FILENAME; }
            set { FILENAME = value; }
        }

        [JsonIgnore]
        public ChatMessageContentType ContentType
        {
            get { return ChatMessageContentTypeHelper.FromId(TYPEID ?? 1); }
            set { TYPEID = value.GetId(); }
        }

        [JsonIgnore]
        public bool IsIncoming => Direction == ChatMessageDirection.Incoming;

        [JsonIgnore]
        public bool IsText => ContentType == ChatMessageContentType.Text;

        [JsonIgnore]
        public bool IsImage => ContentType == ChatMessageContentType.Image;

        [JsonIgnore]
        public bool IsFile => ContentType == ChatMessageContentType.File;

        [JsonIgnore]
        public bool IsSending => State == ChatMessageState.Sending;

        /// <summary>
        /// The agent's own messages count as viewed.
        /// </summary>
        [JsonIgnore]
        public bool MessageIsViewed => !IsIncoming || IsViewed;

        [JsonIgnore]
        public string SenderName => SENDER_NAME;

        [JsonIgnore]
        public string GetDateString => CREATE_DATE.ToString("dd.MM.yyyy HH:mm");

        /// <summary>
        /// The operator's avatar is shown beside incoming messages.
        /// </summary>
        [JsonIgnore]
        public bool DoShowAvatar => IsIncoming;

        /// <summary>
        /// Incoming bubbles are white and get a shadow; the agent's text bubbles are green, red
        /// when sending failed.
        /// </summary>
        [JsonIgnore]
        public bool ShowShadow => IsIncoming;

        [JsonIgnore]
        public Color GetBackgroundColor => State == ChatMessageState.SendError ? Color.IndianRed : IsIncoming || !IsText ? Color.White : Color.SeaGreen;

        /// <summary>
        /// A message starts a new group, with sender and time above it, unless the one before it in
        /// its task's chat came from the same side and sender within five minutes. It reads the task
        /// list through the IoC container, so the woven setters must not read it (DoNotNotify).
        /// </summary>
        [JsonIgnore, DoNotNotify]
        public bool DontAttachToPrev
        {
            get
            {
                var messages = FreshIOC.Container.Resolve<IAisService>().JustGetTaskListOut().FirstOrDefault(task => task.ID == TASK_ID)?.Messages;
                var index = messages?.IndexOf(this) ?? -1;
                if (index < 1) return true;
                var prev = messages[index - 1];
                return prev.Direction != Direction || prev.SENDER_NAME != SENDER_NAME || CREATE_DATE - prev.CREATE_DATE > TimeSpan.FromMinutes(5);
            }
        }

        public void SetState(ChatMessageState state)
        {
            State = state;
        }

        public string GetBytesBase64()
        {
            return Convert.ToBase64String(Bytes);
        }
    }
}
