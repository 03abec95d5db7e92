using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using FreshMvvm;
using LorbeRo.PageModels;
using LorbeRo.Services;
using TaltaRex;
using TaltaRex.Models.TaskModels;
using Xamarin.Forms;

namespace LorbeRo
{
    /// <summary>
    /// App-wide state: the mode flags, the menu and the TLS streams of the open connections.
    /// The last instance made is Current; App makes one on start.
    /// </summary>
    public class Base
    {
        public static Base Current { get; private set; } = new Base();

        // Shared by every instance, so a connection opened before App made a new Base keeps its stream.
        private static readonly ConcurrentDictionary<TcpClient, SslStream> Streams = new ConcurrentDictionary<TcpClient, SslStream>();

        public Base()
        {
            Current = this;
        }

        public bool IsOffline { get; set; }
        public bool DevMode { get; set; }
        public bool IsTaskListLoaded { get; set; }
        public bool MenuAlreadyLoaded { get; set; }
        public bool AgentUpdatesOneTimeProcessed { get; set; }

        /// <summary>
        /// The page model whose page appeared last.
        /// </summary>
        public BasePageModel CurrentPageModel { get; set; }

        public Page menu;
        public MasterDetailPage masterDetailPage;

        /// <summary>
        /// Null until RootPage has made the menu.
        /// </summary>
        public MenuPageModel GetMenu()
        {
            return menu?.GetModel() as MenuPageModel;
        }

        public IDictionary<TcpClient, SslStream> TcpStreams => Streams;

        /// <summary>
        /// Null when the connection has no TLS stream yet.
        /// </summary>
        public SslStream GetStream(TcpClient client)
        {
            return Streams.TryGetValue(client, out var stream) ? stream : null;
        }

        public void AddStream(TcpClient client, SslStream stream)
        {
            // Streams of closed connections are dropped here, so the map holds only open ones.
            foreach (var closed in Streams.Keys.Where(c => !c.Connected))
            {
                Streams.TryRemove(closed, out _);
            }
            Streams[client] = stream;
        }

        /// <summary>
        /// Opens the outgoing task from the outgoing list (a push notification carries only its id);
        /// an unknown id is ignored.
        /// </summary>
        public void OpenOutTask(int taskId, bool openChat)
        {
            var task = FreshIOC.Container.Resolve<IAisService>().JustGetTaskListOut().FirstOrDefault(t => t.ID == taskId);
            if (task != null)
            {
                OpenOutTask(task, openChat);
            }
        }

        /// <summary>
        /// Shows the task's page on the task list's navigation, pushing it unless it is already on
        /// top, and with openChat switches it to the chat tab.
        /// </summary>
        public async void OpenOutTask(DocTask task, bool openChat)
        {
            var menuModel = GetMenu();
            if (task == null || menuModel == null)
            {
                return;
            }

            menuModel.ShowTaskListPage();
            var navigation = (NavigationPage)menuModel.TaskListPage;
            if (!(navigation.CurrentPage.GetModel() is NewTaskPageModel opened && opened.Task == task))
            {
                await navigation.RootPage.GetModel().CoreMethods.PushPageModel<NewTaskPageModel>(task, false, true);
            }

            if (openChat)
            {
                (navigation.CurrentPage.GetModel() as NewTaskPageModel)?.OpenChat();
            }
        }

        /// <summary>
        /// Hands a push the app was started with to the platform's processor.
        /// </summary>
        public void ProcessStartupData()
        {
            DependencyService.Get<IStartupPushProcessor>()?.Process();
        }
    }
}
