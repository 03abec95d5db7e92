/*
 * Central service contract for the app. It covers event and error tracking, login and logoff,
 * document search, creating, sending, cancelling and finishing incoming and outgoing DocTask
 * items, task chat messages, agent update polling, and connectivity and location checks. It also
 * holds shared state such as the login result, agent info, sign-showing flag and operators
 * statistics. The Firebase service resolves it from FreshIOC and calls SendToken only after
 * GetLoginResult returns non-null.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using TaltaRex.Models;
using TaltaRex.Models.TaskModels;
using LorbeRo.Models;
using LorbeRo.Models.ChatModels;
using LorbeRo.Models.TaskModels;
using LorbeRo.Services;
using Microsoft.AppCenter.Crashes;
using TaltaRex.Models.DocModels;

namespace TaltaRex
{
	public interface IAisService
	{
		//Служебные
		void TrackEvent(string name, IDictionary<string, string> properties = null);
		/// <summary>
		/// attachments is a params array, so callers may pass any number of ErrorAttachmentLog
		/// items or none.
		/// </summary>
		void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments);
		void ShowTaskListPage();

		//Данные со страницы задания
		Task<List<DocInfo>> GetLastDocs(int count = 10);
		Task<DocInfo> GetDocByEnp(string enp);
		Task GivePolicy(int p_docid);
		Tuple<string, int> GetConnectParams();
		Task<TcpClient> GetTcpClient();
		int? GetLogId();
		/// <summary>
		/// DoLoginEx adds a confirm code and a token to the credentials that DoLogin takes.
		/// </summary>
		Task<Login> DoLogin(string username, string password, bool doConfirm);
		Task<Login> DoLoginEx(string username, string password, string confirmcode, string token);
		Task<CLN_CLIENTS> GetClientInfo(int clnId);
		Task<List<DocTask>> GetTaskListIn();
		Task<List<DocTask>> GetTaskListOut();
		/// <summary>
		/// These two are synchronous, unlike the awaited GetTaskListIn and GetTaskListOut above.
		/// </summary>
		List<DocTask> JustGetTaskList();
		List<DocTask> JustGetTaskListOut();

		Task RefreshTaskList(int lastId);
		/// <summary>
		/// The push service reads this to decide whether a new token may be sent yet.
		/// </summary>
		Login GetLoginResult();
		CLN_CLIENTS GetAgentInfo();
		void SetAgentInfo(CLN_CLIENTS cln);
		Task ResetUserCredentials();
		Task Logoff(bool p_change_user);

		//Документы		
		Task<DocSearchResult> Docs_GetLast(int userid, int dcount);
		Task<DocSearchResult> Docs_Find(SearchParams par, int dcount);

		//Задания
		Task CheckOutTask(int taskid, int photo_count);
        Task SendToken(string token);
		Task<bool> SendTask(DocTask task);
		Task<bool> AttachUserSign(byte[] bytes, int clnid, IDialogService dialog);
		Task<string> SendPassport(byte[] bytes, IDialogService dialog);
		Task<int> CreateTask(int doc_id,int agent_id);
		Task<int> CreateOutTask(DocTask task,int agent_id);
		Task CancelTask(string p_taskid,string p_reason = null);
		Task GetCacheIn();
		Task GetCacheOut();
		Task FinishTask(DocTask task);

		//Проверка состояния
        Task<bool> IsConnected();
        Task<bool> IsWifiConnected();
        Task<string> GetAppVersion();
		bool IsDeveloper();
		bool GetSignShowing();
		void SetSignShowing(bool value);
		void ShowMenu();
		void HideMenu();
		// новые методы согласно новой архитектуре
		Task<DocTask> AddTaskByDoc(DocInfo doc);
		Task AddTaskIn(DocTask task);
		Task AddTaskOut(DocTask task);
		Task RemoveTask(DocTask task);
		int? GetUserId();

		Task<DocSearchResult> Docs_Find2(SearchParams par, int dcount);

        Task SendTaskMessage(int taskid, ChatMessage message);

		/// <summary>
		/// The first overload takes explicit last state, message and minimum task ids, each
		/// nullable; the second takes none.
		/// </summary>
		Task<AgentUpdates> GetAgentUpdates(int? pStateLastId, int? pMsgLastId, int? pMinTaskId);
		Task<AgentUpdates> GetAgentUpdates();
		Task<AgentUpdates> DoAgentUpdates();

        Task<List<ChatMessage>> GetUserTaskMessages(int pLastId);
		int? GetLastMsgId();
		int? GetLastStateLogId();

        Task<bool> Ping();
        Task Close_OutTask(int p_taskid);
        bool IsLocationAvailable();
        bool IsLocationEnabled();

        /// <summary>
        /// Starting the update check is asynchronous, while stopping it is synchronous.
        /// </summary>
        Task StartCheckAgentUpdates();
        void StopCheckAgentUpdates();

		/// <summary>
		/// Paired getter and setter expose operators statistics as state on the service, like the
		/// agent info and sign-showing pairs.
		/// </summary>
		OperatorsStat GetOperatorsStat();
		void SetOperatorsStat(OperatorsStat stat);

        string GetLastCrashReport();

        Task SendLastCrashReport();

		Task<List<PvpInfo>> GetPvpList();
		Task<List<LpuInfo>> GetLpuList();
    }
}
