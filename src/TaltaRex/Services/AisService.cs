/*
 * Client-side service for a field-agent app that talks to a remote server. It logs in, keeps
 * in-memory lists of incoming and outgoing tasks backed by a cache service, polls for agent
 * updates and uploads photos and signatures. Most server calls build an ACommand that holds either
 * a stored-procedure SQL call or a named GET query. Each one runs through comm.Do with three
 * callbacks (response check, data item, exception) and deserializes the JSON DATA array it gets
 * back. File transfers open their own TcpClient, write the command, read a status reply, answer an
 * OK reply with an OK response and then stream raw bytes. The login held in _loginResult gates
 * nearly everything, and Logoff clearing it is what makes the update loop and its timer stop.
 */
using TaltaRex.Commands;
using TaltaRex.Models;
using TaltaRex.Models.DocModels;
using TaltaRex.Models.TaskModels;
using TaltaRex.Protocol;
using static TaltaRex.Protocol.Transfer;
using FreshMvvm;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using RestSharp;
using LorbeRo;
using LorbeRo.Addins;
using LorbeRo.Messages;
using LorbeRo.Messages.Dialog;
using LorbeRo.Messages.SendTask;
using LorbeRo.Models;
using LorbeRo.Models.ChatModels;
using LorbeRo.Models.TaskModels;
using LorbeRo.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TaltaRex.Services
{
    /// <summary>
    /// Holds all session state for one app instance: the login, the agent, both task lists and the
    /// flags that coordinate the update loop. Most methods read these fields directly rather than
    /// taking them as arguments, so their results depend on which login and load calls ran before.
    /// </summary>
    public class AisService : IAisService
    {
        // Список заданий
        private List<DocTask> _taskList = null;
        // Список исходящих заданий
        private List<DocTask> _taskListOut = null;

        /// <summary>
        /// Holds the send and receive info of the last DoLogin or DoLoginEx call. It is null before
        /// login and after Logoff clears it. Ping, CancelTask, the upload builders and many others
        /// read receiveInfo.LOGID from it without a null check, so they must only run while logged
        /// in.
        /// </summary>
        private Login _loginResult;
        // Агент
        private CLN_CLIENTS _agentInfo;

        // Список последних актов, которые в последний раз будут выведены в списке на страницу "Последние акты" после переключения по боковому меню
        private List<DocInfo> _lastDocList;
        /// <summary>
        /// Guard against overlapping calls to DoAgentUpdates. It is set while a request is in
        /// flight, so a second call made meanwhile (from the loop and the delayed-start timer, for
        /// example) returns null instead of issuing another request. Every exit path of
        /// DoAgentUpdates resets it.
        /// </summary>
        private bool _isAgentUpdatesGetting = false;
        /// <summary>
        /// Mail address held in memory only; SaveAccMail replaces it and nothing in this class
        /// persists it.
        /// </summary>
        private string? _accMail = string.Empty;

        // Не дает отобразить сразу несколько окон со страницами подписи, чтобы предотвратить циклический вызов (в 
        // начале при запуске все них могли инициализироваться, что ошибочно запускать запросы на сервер)
        private bool _isSignShowing = false;

        private bool _initialized = false;

        /// <summary>
        /// Incremented by every DoLogin and DoLoginEx. StartAgentUpdatesAfterInterval takes a
        /// snapshot of it, so a timer scheduled for an earlier login does nothing once a newer
        /// login has happened.
        /// </summary>
        public int LoginCount = 0;
        /// <summary>
        /// Stop signal for the background update loop. The worker started by StartCheckAgentUpdates
        /// sets it, StopCheckAgentUpdates clears it, and both the loop and DoAgentUpdates check it
        /// between steps.
        /// </summary>
        private bool _doCheckAgentUpdates = false;
        /// <summary>
        /// True while the body of the background loop is running. StartCheckAgentUpdates waits for
        /// it to become false before it starts a new worker.
        /// </summary>
        private bool _agentUpdatesWorking = false;

        /// <summary>
        /// Number of DoAgentUpdates attempts since the last Logoff. The value 1 marks the first
        /// attempt, which is the only one that schedules the delayed start of the loop; Logoff sets
        /// it back to 0.
        /// </summary>
        private int _agentUpdatesCount = 0;
        /// <summary>
        /// Starts or restarts the background polling loop. It returns at once when there is no
        /// login or when Base.Current has not yet marked the task list as loaded. If a loop is
        /// flagged as running, it is told to stop, and this method then checks once per second
        /// until the old worker has left its loop. A new worker is then queued with Task.Run; it
        /// calls DoAgentUpdates, logs the result and sleeps GetUpdatesInterval seconds between
        /// rounds.
        /// </summary>
        async public Task StartCheckAgentUpdates()
        {
            if (GetLoginResult() == null)
            {
                return;
            }
            if (!Base.Current.IsTaskListLoaded)
            {
                return;
            }

            // Clearing the flag makes the running worker leave after its current request or delay,
            // which the wait below then observes.
            if (_doCheckAgentUpdates)
            {
                StopCheckAgentUpdates();
            }

            while (_agentUpdatesWorking)
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            // The worker task is not awaited, so this method returns as soon as the worker is
            // queued.
            _ = Task.Run(async () =>
            {
                _doCheckAgentUpdates = true;

                // Both conditions are checked before every round. Logoff nulls the login result,
                // so the loop also ends after a logoff without any call to StopCheckAgentUpdates.
                while (_doCheckAgentUpdates && GetLoginResult() != null)
                {
                    _agentUpdatesWorking = true;
                    // Exceptions from one round are written to the console and do not end the
                    // loop; the next round runs after the usual delay.
                    try
                    {
                        AgentUpdates? updates = await DoAgentUpdates();
                        updates?.Log();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    // The wait is skipped when the loop is about to exit, so a stop or logoff does
                    // not sit through a whole interval first.
                    if (_doCheckAgentUpdates && GetLoginResult() != null)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(GetUpdatesInterval()));
                    }
                }
                // Reached only once the loop has ended; this is what releases a
                // StartCheckAgentUpdates call waiting in its delay loop.
                _agentUpdatesWorking = false;
            });
        }

        /// <summary>
        /// Fetches the newest documents of the logged-in user through Docs_GetLast, 10 by default,
        /// and keeps them in _lastDocList for the last-documents page. It needs a login whose
        /// receive info has a USERID, because userid.Value throws when that is null.
        /// </summary>
        public async Task<List<DocInfo>> GetLastDocs(int count = 10)
        {
            int? userid = GetLoginResult().receiveInfo.USERID;
            _lastDocList = await Docs_GetLast(userid.Value, count);
            return _lastDocList;
        }

        #region MESSAGE
        /// <summary>
        /// MessagingCenter delivers the message object to subscribers registered for this message
        /// type and the same string key. In each sender in this region the key matches the type
        /// name.
        /// </summary>
        public void TaskAdded_Message(DocTask task)
        {
            MessagingCenter.Send(new TaskAddedMessage()
            {
                Task = task
            }, "TaskAddedMessage");
        }
        /// <summary>
        /// Announces that a task left one of the lists; RemoveTask calls it after the cache and the
        /// list have been updated.
        /// </summary>
        public void TaskRemoved_Message(DocTask task)
        {
            MessagingCenter.Send(new TaskRemovedMessage()
            {
                Task = task
            }, "TaskRemovedMessage");
        }
        /// <summary>
        /// The message carries a reference to the field's current list object, which is null if
        /// outgoing tasks were never loaded.
        /// </summary>
        public void RefreshTaskListOut_Message()
        {
            MessagingCenter.Send(new TaskListOutRefreshMessage()
            {
                TaskList = _taskListOut
            }, "TaskListOutRefreshMessage");
        }
        /// <summary>
        /// Sends the incoming list reference; GetTaskListIn calls it on the first load and whenever
        /// the list has grown.
        /// </summary>
        public void RefreshTaskListIn_Message()
        {
            MessagingCenter.Send(new TaskListInRefreshMessage()
            {
                TaskList = _taskList
            }, "TaskListInRefreshMessage");
        }
        /// <summary>
        /// Page navigation is delegated to the menu object that Base.Current holds.
        /// </summary>
        public void ShowTaskListPage()
        {
            Base.Current.GetMenu().ShowTaskListPage();
        }

        #endregion MESSAGE

        /// <summary>
        /// The host comes from Settings.AisHost and the port is fixed at 11115; GetTcpClient reads
        /// both from the returned tuple.
        /// </summary>
        public Tuple<String, int> GetConnectParams()
        {
            string ip = Settings.AisHost;
            int port = 11115;

            return Tuple.Create(ip, port);
        }

        /// <summary>
        /// Opens a new connection on every call. The caller owns the returned client and has to
        /// dispose it, as the blob and upload methods below do with a using declaration. The socket
        /// is created for the InterNetworkV6 address family before ConnectAsync resolves the host.
        /// </summary>
        public async Task<TcpClient> GetTcpClient()
        {
            var connectParams = GetConnectParams();

            string ip = connectParams.Item1;
            int port = connectParams.Item2;

            TcpClient client = new TcpClient(AddressFamily.InterNetworkV6);
            await client.ConnectAsync(ip, port);

            return client;
        }

        /// <summary>
        /// Returns whatever SaveAccMail stored last, initially an empty string. Both mail methods
        /// are async but contain no await, so they complete synchronously.
        /// </summary>
        public async Task<string?> GetAccMail()
        {
            return _accMail;
        }
        public async Task SaveAccMail(string? p_mail)
        {
            _accMail = p_mail;
        }
        /// <summary>
        /// Only sets the _initialized flag; no connection or data load happens here.
        /// </summary>
        public async Task Init()
        {
            _initialized = true;
        }
        /// <summary>
        /// Unlike most methods here, which read LOGID directly, this returns null instead of
        /// throwing when there is no login or no receive info.
        /// </summary>
        public int? GetLogId()
        {
            Login login = GetLoginResult();
            if (login == null || login.receiveInfo == null)
            {
                return null;
            }
            return login.receiveInfo.LOGID;
        }
        public Login GetLoginResult()
        {
            return _loginResult;
        }
        public CLN_CLIENTS GetAgentInfo()
        {
            return _agentInfo;
        }
        public void SetAgentInfo(CLN_CLIENTS? cln)
        {
            _agentInfo = cln;
        }


        /// <summary>
        /// Drops the login, the agent and both task lists, so the next GetTaskListIn or
        /// GetTaskListOut reloads from the cache. _lastDocList and the saved mail are left as they
        /// are.
        /// </summary>
        private void ClearObjects()
        {
            _loginResult = null;
            _agentInfo = null;
            _taskList = null;
            _taskListOut = null;
        }

        /// <summary>
        /// Clears the user name, password and token stored in Settings, so no saved login remains
        /// for the next start.
        /// </summary>
        public async Task ResetUserCredentials()
        {
            //убираем сохраненного ранее пользователя
            Settings.UserName = null;
            Settings.PassWord = null;
            Settings.Token = null;
        }

        /// <summary>
        /// Ends the session on the device and on the server. The update counter is reset first, so
        /// the next login schedules its delayed update start again. When p_change_user is true the
        /// stored credentials are removed even while offline. Offline, or without a LOGID, the
        /// method returns before touching memory. Otherwise it clears in-memory state before the
        /// server call, so the update loop and timers already see no login even if that call fails;
        /// server errors are only logged.
        /// </summary>
        public async Task Logoff(bool p_change_user)
        {
            _agentUpdatesCount = 0;

            if (p_change_user)
            {
                await ResetUserCredentials();
            }

            if (Base.Current.IsOffline)
            {
                return;
            }
            // LOGID is read into a local here because ClearObjects below discards the login result
            // that holds it.
            var logid = GetLoginResult()?.receiveInfo?.LOGID;
            if (logid == null)
            {
                return;
            }

            //убираем инфу
            ClearObjects();

            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = "begin newuis.pkg_json_server.Logoff(:P_LOGID, :P_CHANGE_USER); end;";
            comm.Request.LOGID = logid;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;
            comm.Request.AddParam("P_LOGID", logid, AParamType.IN, AParamDataType.NUMBER);
            // The boolean goes to the server as a NUMBER, 1 for a change of user and 0 otherwise.
            comm.Request.AddParam("P_CHANGE_USER", p_change_user ? 1 : 0, AParamType.IN, AParamDataType.NUMBER);

            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    dbg("Ошибка Logoff: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                dbg("Ошибка Logoff: " + exception.Message);
            });

        }

        /// <summary>
        /// Sends a PING command tagged with the current LOGID and returns the boolean from comm.Do.
        /// It needs a login, since receiveInfo is read without a null check. Its callbacks log
        /// errors instead of throwing them.
        /// </summary>
        public async Task<bool> Ping()
        {
            int? logid = GetLoginResult().receiveInfo.LOGID;
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.PING;
            comm.Request.LOGID = logid;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            return await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    dbg("Ping error 2: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                App.Dbg("Ping error: " + exception.Message);
            });
        }

        /// <summary>
        /// Registers a push token with the server for this login, agent, platform and device id. It
        /// returns quietly when there is no login. Any exception, including one caused by missing
        /// agent info, is written to the console and not rethrown, so callers cannot tell whether
        /// the token reached the server.
        /// </summary>
        async public Task SendToken(string token)
        {
            try
            {
                App.Dbg("Sending token");
                if (GetLoginResult()?.receiveInfo == null)
                {
                    return;
                }

                int? logid = GetLoginResult().receiveInfo.LOGID;
                ACommand comm = new ACommand();
                comm.Request.COMMAND = ACommandType.SQL;
                comm.Request.SQL = "begin newuis.pkg_json_server.SendToken(:P_LOGID, :P_AGENTID, :P_PLATFORM, :P_TOKEN, :P_DEVICEID); end;";
                comm.Request.LOGID = logid;
                comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
                comm.Request.ONLYDATA = -1;
                comm.Request.AddParam("P_LOGID", logid, AParamType.IN, AParamDataType.NUMBER);
                // GetAgentInfo must have been filled by SetAgentInfo; a null agent throws here and
                // ends up in the catch below.
                var agentid = GetAgentInfo().ID;
                comm.Request.AddParam("P_AGENTID", agentid, AParamType.IN, AParamDataType.NUMBER);
                string deviceplatform = DeviceHelper.GetDevicePlatfom();
                comm.Request.AddParam("P_PLATFORM", deviceplatform, AParamType.IN, AParamDataType.STRING);
                comm.Request.AddParam("P_TOKEN", token, AParamType.IN, AParamDataType.STRING);
                string deviceid = DeviceHelper.GetDeviceId();
                comm.Request.AddParam("P_DEVICEID", deviceid, AParamType.IN, AParamDataType.STRING);

                await comm.Do(aResponse =>
                {
                    if (aResponse.IsError())
                    {
                        dbg("Ошибка отправки токена: " + aResponse.ERRMESSAGE);
                    }
                }, item =>
                {
                }, exception =>
                {
                });
                App.Dbg("comm.Do END");

            }
            catch (Exception e)
            {
                Console.WriteLine("Error SendToken: " + e.Message);
            }

        }

        /// <summary>
        /// Reads the running app version from the version-tracking plugin; GetBaseLogin puts it
        /// into the login payload.
        /// </summary>
        public async Task<string> GetAppVersion()
        {
            return Plugin.VersionTracking.CrossVersionTracking.Current.CurrentVersion;
        }

        /// <summary>
        /// Collects only the IPv4 addresses of Wi-Fi and Ethernet interfaces; IPv6 addresses and
        /// other interface types are skipped, and the result can be empty.
        /// </summary>
        public List<IPAddress> GetIpList()
        {
            List<IPAddress> result = new List<IPAddress>();

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) //Wireless80211
                {
                    foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            result.Add(ip.Address);
                        }
                    }
                }
            }
            return result;
        }

        public async Task<Login> GetBaseLogin(string username, string password)
        {
            string resIp = string.Empty;

            var iplist = GetIpList();

            for (int i = 0; i < iplist.Count; i++)
            {
                IPAddress ip = iplist[i];
                // The separator goes before every address except the first, so the joined string
                // has no trailing ';'.
                if (i > 0)
                {
                    resIp = resIp + ";";
                }
                resIp = resIp + "" + ip;
            }

            var version = await GetAppVersion();

            var devId = DeviceHelper.GetDeviceId();

            // Формируем входные параметры для команды
            var login = new Login
            {
                sendInfo = {
                        User = username,
                        Pass = password,
                        WinUser = DeviceHelper.GetDeviceModel(),
                        IpAddr = resIp,
                        OsType = DeviceHelper.GetDevicePlatfom()  + " " +  DeviceHelper.GetDeviceOsVersion(),
                        DeviceId = devId,
                        AppVersion = version
                    }
            };

            return login;
        }

        /// <summary>
        /// Login variant that also sends a confirmation code and a token. LoginCount goes up before
        /// the request, so a delayed update start still pending from an earlier login is ignored.
        /// Whatever LoginCommands.DoLoginEx returns is stored in _loginResult and returned without
        /// any check here.
        /// </summary>
        public async Task<Login> DoLoginEx(string username, string password, string confirmcode, string token)
        {
            LoginCount++;
            var login = await GetBaseLogin(username, password);
            login.sendInfo.ConfirmCode = confirmcode;
            login.sendInfo.Token = token;
            App.Dbg($"#Login.SendInfo: {login.sendInfo}");
            var rinfo = await LoginCommands.DoLoginEx(login.sendInfo);
            App.Dbg($"#Login.ReceiveInfo: {rinfo}");
            login.receiveInfo = rinfo;
            _loginResult = login;
            return login;
        }

        /// <summary>
        /// Same flow as DoLoginEx, but it sets DoConfirm on the send info instead of the code and
        /// the token; the result again replaces _loginResult without a check.
        /// </summary>
        public async Task<Login> DoLogin(string username, string password, bool doConfirm)
        {
            LoginCount++;
            var login = await GetBaseLogin(username, password);
            login.sendInfo.DoConfirm = doConfirm;
            App.Dbg($"#Login.SendInfo: {login.sendInfo}");
            var loginResult = await LoginCommands.DoLogin(login.sendInfo);
            App.Dbg($"#Login.ReceiveInfo: {loginResult}");
            login.receiveInfo = loginResult;
            _loginResult = login;
            return login;
        }

        /// <summary>
        /// Looks up documents through the named query DocByEnp and returns the first row, or null
        /// when the DATA array is empty. Response errors and transport exceptions are thrown again
        /// from the callbacks instead of being logged.
        /// </summary>
        public async Task<DocInfo?> GetDocByEnp(string enp)
        {
            DocInfo? res = null;

            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "DocByEnp";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("P_ENP", enp);

            DocSearchResult docs = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                var jd = JObject.Parse(json);

                JArray data = jd.GetValue("DATA") as JArray;

                // The DATA array is turned back into text and deserialized as a DocSearchResult,
                // the list type that the caller indexes below.
                docs = JsonConvert.DeserializeObject<DocSearchResult>(data.ToString());
            }, exception =>
            {
                throw exception;
            })
            );

            if (docs.Any())
            {
                res = docs[0];
            }



            return res;
        }

        /// <summary>
        /// Runs the named query Docs_GetLast with the user id and the maximum number of rows. It
        /// returns the DATA array as a DocSearchResult, or null when no data item arrived.
        /// </summary>
        public async Task<DocSearchResult> Docs_GetLast(int userid, int dcount)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "Docs_GetLast";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("user_id", userid);
            comm.Request.AddParam("dcount", dcount);


            DocSearchResult docs = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                var jd = JObject.Parse(json);

                JArray data = jd.GetValue("DATA") as JArray;

                docs = JsonConvert.DeserializeObject<DocSearchResult>(data.ToString());
            }, exception =>
            {
                throw exception;
            })
            );

            return docs;
        }

        /// <summary>
        /// Runs the named query GetClientInfo for one client id and uses only the first DATA row;
        /// an empty DATA array makes data[0] throw inside the callback.
        /// </summary>
        public async Task<CLN_CLIENTS> GetClientInfo(int clnId)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "GetClientInfo";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("clnid", clnId);

            CLN_CLIENTS cln = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                var jd = JObject.Parse(json);

                JArray data = jd.GetValue("DATA") as JArray;

                cln = JsonConvert.DeserializeObject<CLN_CLIENTS>(data[0].ToString());
            }, exception =>
            {
                throw exception;
            })
            );

            return cln;
        }

        /// <summary>
        /// Returns the incoming task list and fills it lazily. On the first call it is seeded from
        /// the cache, and every cached task is post-processed. Online, it then asks the server for
        /// tasks after the highest local ID, or for all tasks with LAST_ID 0 when the list is
        /// empty; offline it only makes sure a list exists. A refresh message goes out on the first
        /// load or when the count has grown.
        /// </summary>
        public async Task<List<DocTask>> GetTaskListIn()
        {
            // These snapshots are taken before any loading and are compared at the end to decide
            // whether subscribers need a refresh.
            bool wasNull = _taskList == null;
            int? curListCount = _taskList?.Count;

            if (_taskList == null)
            {
                await GetCacheIn();
                if (_taskList != null && _taskList.Any())
                {
                    foreach (var task in _taskList)
                    {
                        task.DoAfterDeserialize(false);
                    }
                }
            }

            if (Base.Current.IsOffline)
            {
                if (_taskList == null)
                {
                    _taskList = new List<DocTask>();
                }

            }
            else
            {
                if (_taskList == null || !_taskList.Any())
                {
                    await RefreshTaskList(0);
                }
                else
                {
                    // Tasks without an ID count as 0. For example, local IDs 5, 12 and 9 give
                    // lastId 12, which RefreshTaskList passes to the server as LAST_ID.
                    int lastId = _taskList.Max(task => task.ID.GetValueOrDefault());
                    await RefreshTaskList(lastId);
                }
            }

            // curListCount is null when the list started as null; wasNull covers that case,
            // because comparing with null is false. For example, 3 tasks before and 5 after send
            // the message, while 3 and 3 do not.
            if (wasNull || (_taskList != null && _taskList.Count > curListCount)) //значит добавились новые
            {

                RefreshTaskListIn_Message();
            }
            return _taskList;
        }

        /// <summary>
        /// Returns the outgoing task list. Unlike GetTaskListIn it never queries the server; it
        /// only reloads from the cache when the list is null or empty. The refresh message follows
        /// the same rule as for incoming tasks, and Base.Current.ProcessStartupData runs on every
        /// call before the list is returned.
        /// </summary>
        public async Task<List<DocTask>> GetTaskListOut()
        {
            bool wasNull = _taskListOut == null;
            int? curListCount = _taskListOut?.Count;

            // An empty list also triggers a cache read, so a cache that holds no outgoing tasks is
            // read again on every call.
            if (_taskListOut == null || !_taskListOut.Any())
            {
                await GetCacheOut();
                if (_taskListOut != null && _taskListOut.Any())
                {
                    foreach (var task in _taskListOut)
                    {
                        task.DoAfterDeserialize(false);
                    }
                }
            }

            // Offline, a missing list is replaced by an empty one, so callers get a list rather
            // than null; online, the list stays null if the cache was empty.
            if (Base.Current.IsOffline)
            {
                if (_taskListOut == null)
                {
                    _taskListOut = new List<DocTask>();
                }

            }

            if (wasNull || (_taskListOut != null && _taskListOut.Count > curListCount)) //значит добавились новые
            {

                RefreshTaskListOut_Message();
            }

            Base.Current.ProcessStartupData();

            return _taskListOut;
        }

        /// <summary>
        /// Wraps a document in a new incoming task with empty signature and client photos, then
        /// hands it to AddTaskIn, which caches and announces it.
        /// </summary>
        public async Task<DocTask> AddTaskByDoc(DocInfo doc)
        {
            DocTask task = new DocTask();
            task.Direction = TaskDirection.In;
            task.DOC = doc;
            task.SignaturePhoto = new DocPhoto();
            task.ClnPhoto = new DocPhoto();
            await AddTaskIn(task);
            return task;
        }

        /// <summary>
        /// The new task goes to the front of the list. The cache write is awaited before
        /// TaskAddedMessage is sent, so the task is saved by the time subscribers hear of it.
        /// </summary>
        public async Task AddTaskIn(DocTask task)
        {
            if (_taskList == null)
            {
                _taskList = new List<DocTask>();
            }
            _taskList.Insert(0, task);
            await FreshIOC.Container.Resolve<ICacheService>().SaveTask(task);
            TaskAdded_Message(task);
        }
        /// <summary>
        /// Same as AddTaskIn, but for the outgoing list.
        /// </summary>
        public async Task AddTaskOut(DocTask task)
        {
            if (_taskListOut == null)
            {
                _taskListOut = new List<DocTask>();
            }

            _taskListOut.Insert(0, task);

            await FreshIOC.Container.Resolve<ICacheService>().SaveTask(task);

            TaskAdded_Message(task);
        }

        /// <summary>
        /// Runs the named query GetLpuList. The whole JSON reply is read as
        /// DataResponse&lt;LpuInfo&gt; and its Data converted to a list; null is returned when no
        /// data item arrived.
        /// </summary>
        public async Task<List<LpuInfo>?> GetLpuList()
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "GetLpuList";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;


            List<LpuInfo>? list = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);

                var resp = JsonConvert.DeserializeObject<DataResponse<LpuInfo>>(json);

                list = resp.Data.ToList();

            }, exception =>
            {
                throw exception;
            })
            );

            return list;
        }
        /// <summary>
        /// Same shape as GetLpuList, for the list returned by the GetPvpList query.
        /// </summary>
        public async Task<List<PvpInfo>?> GetPvpList()
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "GetPvpList";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            List<PvpInfo>? list = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);

                var resp = JsonConvert.DeserializeObject<DataResponse<PvpInfo>>(json);

                list = resp.Data.ToList();

            }, exception =>
            {
                throw exception;
            })
            );

            return list;
        }

        /// <summary>
        /// Fetches chat messages for the current user after pLastId, passing both to the query.
        /// GetUserId needs a login and throws without one.
        /// </summary>
        async public Task<List<ChatMessage>> GetUserTaskMessages(int pLastId)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "GetUserTaskMessages";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("P_USERID", GetUserId());
            comm.Request.AddParam("P_LASTID", pLastId);

            List<ChatMessage>? list = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                var resp = JsonConvert.DeserializeObject<DataResponse<ChatMessage>>(json);

                list = resp.Data.ToList();

            }, exception =>
            {
                throw exception;
            })
            );

            return list;
        }

        /// <summary>
        /// Returns the highest message ID over all outgoing tasks, or 0 when there are none; the
        /// outer Max takes the maximum of each task's own maximum. For example, tasks with message
        /// IDs {3, 7} and {5} give 7.
        /// </summary>
        public int? GetLastMsgId()
        {
            if (_taskListOut == null || !_taskListOut.Any())
            {
                return 0;
            }

            return _taskListOut.Max(task => task.Messages.Max(message => message.ID));
        }

        /// <summary>
        /// Returns the highest LastStateLogId among outgoing tasks, or 0 when the list is missing
        /// or empty.
        /// </summary>
        public int? GetLastStateLogId()
        {
            if (_taskListOut == null || !_taskListOut.Any())
            {
                return 0;
            }
            return _taskListOut.Max(task => task.LastStateLogId);
        }

        /// <summary>
        /// Gathers from local state the three ids that the server query takes. The minimum is taken
        /// over the IDs of real outgoing tasks only. With no real tasks, Min over nullable ids
        /// yields null and the query receives 0; real tasks 40 and 33 give 33.
        /// </summary>
        public async Task<AgentUpdates?> GetAgentUpdates()
        {
            int? minTaskId = JustGetTaskListOut().Where(task => task.IsReal).Min(task => task.ID);
            return await GetAgentUpdates(GetLastStateLogId(), GetLastMsgId(), minTaskId);
        }

        /// <summary>
        /// Only clears the flag; the worker finishes its current request or delay before it sees
        /// the change.
        /// </summary>
        public void StopCheckAgentUpdates()
        {
            App.Dbg("########## StopCheckAgentUpdates");
            _doCheckAgentUpdates = false;
        }

        /// <summary>
        /// Seconds between update rounds, taken from the server's login reply; 30 when the value is
        /// missing or there is no login.
        /// </summary>
        private int GetUpdatesInterval()
        {
            return GetLoginResult()?.receiveInfo?.UPDATES_INTERVAL ?? 30;
        }
        /// <summary>
        /// Schedules a single StartCheckAgentUpdates call after one update interval. Returning
        /// false from the callback makes Device.StartTimer run it only once. The LoginCount
        /// snapshot makes the timer do nothing if the user logged out or logged in again in the
        /// meantime.
        /// </summary>
        private void StartAgentUpdatesAfterInterval()
        {

            int interval = GetUpdatesInterval();
            App.Dbg($"########## Start Agent Updates After {interval} Seconds..");

            int curLoginCount = LoginCount;

            Device.StartTimer(TimeSpan.FromSeconds(interval), () =>
            {
                if (GetLoginResult() == null || LoginCount != curLoginCount)
                {
                    return false;
                }

                App.Dbg($"########## StartED Agent Updates After {interval} Seconds !");
                // Not awaited; StartCheckAgentUpdates queues its own worker and returns.
                StartCheckAgentUpdates();
                return false;
            });
        }


        /// <summary>
        /// Runs one update round: it fetches the updates for the outgoing tasks and applies them
        /// with Process. It returns null when there is no login, when CanOutTask is false or when
        /// another round is already running. The first round after a login (count 1) schedules the
        /// background loop after one interval, whether the round succeeds or fails. If a stop was
        /// requested while the request was in flight, the result is discarded. Exceptions are
        /// rethrown once the guard has been released.
        /// </summary>
        public async Task<AgentUpdates?> DoAgentUpdates()
        {
            if (GetLoginResult() == null)
            {
                return null;
            }

            if (GetLoginResult().receiveInfo.CanOutTask == false)
            {
                return null;
            }

            App.Dbg("########## DoAgentUpdates");
            if (_isAgentUpdatesGetting)
            {

                App.Dbg("########## _isAgentUpdatesGetting");
                return null;
            }
            _isAgentUpdatesGetting = true;

            // Snapshot of the loop flag at entry; a change from true to false during the request
            // means StopCheckAgentUpdates was called meanwhile.
            bool cur_doCheckAgentUpdates = _doCheckAgentUpdates;

            try
            {
                _agentUpdatesCount++;
                App.Dbg($"########## _agentUpdatesCount = {_agentUpdatesCount}");
                var res = await GetAgentUpdates();

                if (cur_doCheckAgentUpdates && !_doCheckAgentUpdates)
                {
                    App.Dbg("########## во время GetAgentUpdates получили сигнал остановиться");
                    _isAgentUpdatesGetting = false;
                    return null;
                }

                // A logoff during the request also discards the result before it is applied.
                if (GetLoginResult() == null)
                {
                    _isAgentUpdatesGetting = false;
                    return null;
                }

                res?.Process();

                // Marks on the shared Base object that updates have been applied at least once.
                Base.Current.AgentUpdatesOneTimeProcessed = true;

                // The guard is released before the timer is scheduled below, so a new round can
                // start as soon as this one is done.
                _isAgentUpdatesGetting = false;

                if (GetLoginResult() == null)
                {
                    return null;
                }

                // Only the first round of a login schedules the loop; later rounds, including the
                // ones the loop itself runs, skip this.
                if (_agentUpdatesCount == 1)
                {
                    StartAgentUpdatesAfterInterval();
                }

                return res;
            }
            catch (Exception e)
            {
                // Released first, so a failed round does not leave the guard set and block later
                // rounds.
                _isAgentUpdatesGetting = false;
                Console.WriteLine(e);

                if (GetLoginResult() == null)
                {
                    return null;
                }

                if (cur_doCheckAgentUpdates && !_doCheckAgentUpdates)
                {
                    App.Dbg("########## во время GetAgentUpdates был Exception но получили сигнал остановиться");
                    return null;
                }

                if (_agentUpdatesCount == 1)
                {
                    StartAgentUpdatesAfterInterval();
                }

                // The original exception is rethrown; when the background loop made the call, it
                // catches and logs it there.
                throw;
            }
        }

        /// <summary>
        /// Runs the named query GetAgentUpdates with the user id and the three ids, sending null
        /// ids as 0. Only the first DATA row is read as an AgentUpdates; a missing or empty DATA
        /// array yields null, and errors are thrown again.
        /// </summary>
        public async Task<AgentUpdates?> GetAgentUpdates(int? pStateLastId, int? pMsgLastId, int? pMinTaskId)
        {
            App.Dbg("GetAgentUpdates START !");
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "GetAgentUpdates";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("P_USERID", GetUserId());
            comm.Request.AddParam("P_STATE_LASTID", pStateLastId ?? 0);
            comm.Request.AddParam("P_MSG_LASTID", pMsgLastId ?? 0);
            comm.Request.AddParam("P_MIN_TASKID", pMinTaskId.GetValueOrDefault());

            AgentUpdates? res = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);

                var jd = JObject.Parse(json);

                JArray data = jd.GetValue("DATA") as JArray;

                if (data != null && data.Any())
                {
                    res = JsonConvert.DeserializeObject<AgentUpdates>(data[0].ToString());
                }


            }, exception =>
            {
                throw exception;
            })
            );

            return res;
        }

        /// <summary>
        /// Downloads the current agent's tasks after lastId and puts them at the front of the
        /// incoming list, caching each one. Agent info must be set, because its ID is read without
        /// a check. The list is left unchanged when the reply has no rows or no data item arrived.
        /// </summary>
        public async Task RefreshTaskList(int lastId)
        {
            if (_taskList == null)
            {
                _taskList = new List<DocTask>();
            }

            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            App.Dbg("GetTaskList START !");

            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "GetTaskList";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;
            var agentid = GetAgentInfo().ID;
            comm.Request.AddParam("AGENT_ID", agentid);
            comm.Request.AddParam("LAST_ID", lastId);

            List<DocTask> tmpTasks = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                App.Dbg("1");
                string json = Reader.StringFromBytes(item.Bytes);
                App.Dbg("2");
                var resp = JsonConvert.DeserializeObject<DataResponse<DocTask>>(json);

                tmpTasks = resp.Data.ToList();

                App.Dbg("5");
            }, exception =>
            {
                throw exception;
            })
            );

            if (tmpTasks == null)
            {
                return;
            }

            if (!tmpTasks.Any())
            {
                return;
            }

            App.Dbg($"new tasks count = {tmpTasks.Count}");
            // Each task is inserted at index 0 in the order received, so the last one received
            // ends up first: receiving [A, B] onto [X] gives [B, A, X]. Before caching, each task
            // is post-processed and FillFakePhotosByCatAndSteps runs on it.
            foreach (var task in tmpTasks)
            {
                task.DoAfterDeserialize(false);
                task.FillFakePhotosByCatAndSteps();
                _taskList.Insert(0, task);
                // Each save is awaited inside the loop, so tasks are cached one at a time in
                // insert order.
                await FreshIOC.Container.Resolve<ICacheService>().SaveTask(task);
            }

            App.Dbg("GetTaskList END !");
        }

        /// <summary>
        /// Поиск по актам
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        public async Task<DocSearchResult> Docs_Find(SearchParams par, int dcount)
        {
            // Search values are normalized before sending: text fields are trimmed, name parts
            // upper-cased, and both sign dates formatted as two-digit day, two-digit month and
            // four-digit year separated by dots. A null text field stays null.
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "Docs_Find";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("doc_id", par.AGREEID?.Trim());

            comm.Request.AddParam("signdate_from", par.SIGNFROM.ToString("dd.MM.yyyy"));
            comm.Request.AddParam("signdate_till", par.SIGNTILL.ToString("dd.MM.yyyy"));

            comm.Request.AddParam("fam", par.FAM?.Trim().ToUpper());

            comm.Request.AddParam("im", par.IM?.Trim().ToUpper());

            comm.Request.AddParam("ot", par.OT?.Trim().ToUpper());

            comm.Request.AddParam("npolis", par.NPOLIS?.Trim());

            comm.Request.AddParam("enp", par.ENP?.Trim());

            comm.Request.AddParam("dcount", dcount);

            DocSearchResult docs = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                JObject jd;
                // A parse failure is rethrown with the raw reply text in the message, so the bad
                // server output shows up in the error.
                try
                {
                    jd = JObject.Parse(json);
                }
                catch (Exception e)
                {
                    throw new Exception("Не могу распарсить входящую строку: " + json + ". Ошибка: " + e.Message);
                }

                JArray data = jd.GetValue("DATA") as JArray;

                docs = JsonConvert.DeserializeObject<DocSearchResult>(data.ToString());
            }, exception =>
            {
                throw exception;
            })
            );

            return docs;
        }

        /// <summary>
        /// Поиск по актам
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        public async Task<DocSearchResult> Docs_Find2(SearchParams par, int dcount)
        {
            // Same search as Docs_Find against the Docs_Find2 query, with a birth date parameter
            // added.
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "Docs_Find2";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("doc_id", par.AGREEID?.Trim());

            comm.Request.AddParam("signdate_from", par.SIGNFROM.ToString("dd.MM.yyyy"));
            comm.Request.AddParam("signdate_till", par.SIGNTILL.ToString("dd.MM.yyyy"));

            comm.Request.AddParam("fam", par.FAM?.Trim().ToUpper());

            comm.Request.AddParam("im", par.IM?.Trim().ToUpper());

            comm.Request.AddParam("ot", par.OT?.Trim().ToUpper());

            comm.Request.AddParam("npolis", par.NPOLIS?.Trim());

            comm.Request.AddParam("enp", par.ENP?.Trim());

            // DR goes out as an empty string when it is unset (DateTime.MinValue) or not later
            // than the cutoff parsed on this line; otherwise it is formatted like the sign dates.
            var dr = (par.DR <= DateTime.MinValue || par.DR <= DateTime.ParseExact("01.01.1910", "dd.MM.yyyy", CultureInfo.InvariantCulture)) ? "" : par.DR.ToString("dd.MM.yyyy");
            comm.Request.AddParam("dr", dr);

            comm.Request.AddParam("dcount", dcount);

            DocSearchResult docs = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                JObject jd;
                try
                {
                    jd = JObject.Parse(json);
                }
                catch (Exception e)
                {
                    throw new Exception("Не могу распарсить входящую строку: " + json + ". Ошибка: " + e.Message);
                }

                JArray data = jd.GetValue("DATA") as JArray;

                docs = JsonConvert.DeserializeObject<DocSearchResult>(data.ToString());
            }, exception =>
            {
                throw exception;
            })
            );

            return docs;
        }

        /// <summary>
        /// Calls the CancelTask procedure with the task id and an optional reason, which stays null
        /// when omitted. The id arrives as a string but is bound as a NUMBER. Errors are thrown
        /// from the callbacks.
        /// </summary>
        public async Task CancelTask(string p_taskid, string p_reason = null)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = $"begin newuis.pkg_json_server.CancelTask(:p_taskid, :p_reason); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("p_taskid", p_taskid, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("p_reason", p_reason, AParamType.IN, AParamDataType.STRING);

            // Отправляем команду
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw exception;
            });
            App.Dbg("comm.Do END");
        }

        /// <summary>
        /// Returns the incoming list and creates an empty one on first use, so callers always get a
        /// non-null list. Unlike GetTaskListIn it never touches the cache or the server.
        /// </summary>
        public List<DocTask> JustGetTaskList()
        {
            if (_taskList == null)
            {
                _taskList = new List<DocTask>();
            }
            return _taskList;
        }
        /// <summary>
        /// Same as JustGetTaskList for the outgoing list; GetAgentUpdates and GetCacheOut rely on
        /// it never returning null.
        /// </summary>
        public List<DocTask> JustGetTaskListOut()
        {
            if (_taskListOut == null)
            {
                _taskListOut = new List<DocTask>();
            }
            return _taskListOut;
        }
        /// <summary>
        /// Closes an outgoing task on the server. Errors are wrapped in a task-completion message,
        /// and a false result from comm.Do also throws, so a normal return means comm.Do reported
        /// success.
        /// </summary>
        public async Task Close_OutTask(int p_taskid)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = $"begin newuis.pkg_json_server.Close_OutTask(:p_taskid); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("p_taskid", p_taskid, AParamType.IN, AParamDataType.NUMBER);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception("Ошибка завершения таска: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw new Exception("Ошибка завершения таска: " + exception.Message);
            }
            );

            if (!succ)
            {
                throw new Exception("Ошибка завершения таска");
            }

            App.Dbg("comm.Do END");
        }


        /// <summary>
        /// Calls the GivePolicy procedure for a document, following the same pattern: errors are
        /// wrapped, and a false result from comm.Do throws.
        /// </summary>
        public async Task GivePolicy(int p_docid)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = $"begin newuis.pkg_json_server.GivePolicy(:P_DOCID); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("P_DOCID", p_docid, AParamType.IN, AParamDataType.NUMBER);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception("Ошибка выдачи полиса: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw new Exception("Ошибка выдачи полиса: " + exception.Message);
            }
            );

            if (!succ)
            {
                throw new Exception("Ошибка выдачи полиса");
            }

            App.Dbg("comm.Do END");
        }

        /// <summary>
        /// The procedure name depends on the task's direction, FinishTask for incoming and
        /// FinishOutTask for anything else, and is put into the SQL text. The task ID is bound as a
        /// parameter, and failures throw the same way as in Close_OutTask.
        /// </summary>
        public async Task FinishTask(DocTask task)
        {
            string tname = task.Direction == TaskDirection.In ? "FinishTask" : "FinishOutTask";
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = $"begin newuis.pkg_json_server.{tname}(:p_taskid); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("p_taskid", task.ID, AParamType.IN, AParamDataType.NUMBER);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception("Ошибка завершения таска: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw new Exception("Ошибка завершения таска: " + exception.Message);
            }
            );

            if (!succ)
            {
                throw new Exception("Ошибка завершения таска");
            }

            App.Dbg("comm.Do END");
        }

        /// <summary>
        /// Sends the task's note to the UploadTask procedure. It returns true on success and
        /// otherwise throws, so it never returns false.
        /// </summary>
        public async Task<bool> UpdTaskInfo(DocTask task)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = $"begin newuis.pkg_json_server.UploadTask(:p_taskid, :p_note); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("p_taskid", task.ID, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("p_note", task.NOTE, AParamType.IN, AParamDataType.STRING);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception("Ошибка завершения таска: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw new Exception("Ошибка завершения таска: " + exception.Message);
            }
            );

            if (!succ)
            {
                throw new Exception("Ошибка завершения таска");
            }

            App.Dbg("comm.Do END");

            return true;

        }

        /// <summary>
        /// The last operator statistics live only in the LastOperatorsStat property; these two
        /// methods read and replace it.
        /// </summary>
        public OperatorsStat GetOperatorsStat()
        {
            return LastOperatorsStat;
        }

        public void SetOperatorsStat(OperatorsStat stat)
        {
            LastOperatorsStat = stat;
        }

        public OperatorsStat LastOperatorsStat { get; set; }

        /// <summary>
        /// Picks the list that matches the task's direction, removes the task from the cache by
        /// GetId and then from memory, and announces the removal. The list for that direction must
        /// already exist.
        /// </summary>
        public async Task RemoveTask(DocTask task)
        {
            var dir = task.Direction;
            List<DocTask>? tlist = dir == TaskDirection.In ? _taskList : _taskListOut;

            await FreshIOC.Container.Resolve<ICacheService>().RemoveTask(task.GetId());
            tlist.Remove(task);

            TaskRemoved_Message(task);
        }

        /// <summary>
        /// Reports the flag described at its field, which callers set with SetSignShowing before
        /// opening a signature page.
        /// </summary>
        public bool GetSignShowing()
        {
            return _isSignShowing;
        }

        public void SetSignShowing(bool value)
        {
            _isSignShowing = value;
        }

        /// <summary>
        /// Builds a BLOBUPLOAD command tied to an agreement id. The blob list describes the files
        /// that SendTask then streams on the same connection, in the same order.
        /// </summary>
        public ACommand GetCommandUploadByAgreeId(int? agreeid, List<BlobForSend> blobs)
        {
            return new ACommand()
            {
                Request = {
                        COMMAND = ACommandType.BLOBUPLOAD,
                        AGREEID = agreeid,
                        LOGID = GetLoginResult().receiveInfo.LOGID,
                        BLOBS = blobs
                    }
            };
        }

        /// <summary>
        /// Same as GetCommandUploadByAgreeId, but the upload is tied to a task id; SendTask uses it
        /// for outgoing tasks.
        /// </summary>
        public ACommand GetCommandUploadByTaskId(int? taskid, List<BlobForSend> blobs)
        {
            return new ACommand()
            {
                Request = {
                        COMMAND = ACommandType.BLOBUPLOAD,
                        TASKID = taskid,
                        LOGID = GetLoginResult().receiveInfo.LOGID,
                        BLOBS = blobs
                    }
            };
        }

        /// <summary>
        /// Builds the BLOBLIST2 request that GetBlobs sends to list an agreement's stored files.
        /// </summary>
        public ACommand GetCommandBlobList2(int? agreeid)
        {
            return new ACommand()
            {
                Request = {
                        COMMAND = ACommandType.BLOBLIST2,
                        AGREEID = agreeid,
                        LOGID = GetLoginResult().receiveInfo.LOGID
                    }
            };
        }

        /// <summary>
        /// Builds the BLOBFULL request that GetBlob sends to fetch one stored file.
        /// </summary>
        public ACommand GetCommandBlobFull(int? blobid)
        {
            return new ACommand()
            {
                Request = {
                        COMMAND = ACommandType.BLOBFULL,
                        BLOBID = blobid,
                        LOGID = GetLoginResult().receiveInfo.LOGID
                    }
            };
        }

        /// <summary>
        /// Serializes the request to JSON and writes it with Writer.WriteAsync, passing doCrypt
        /// through. It returns true when more than zero bytes were written.
        /// </summary>
        public async Task<bool> SendACommand(TcpClient client, ACommand comm, bool doCrypt = true)
        {
            string json = comm.Request.AsJson();
            App.Dbg(json);

            App.Dbg("start command write");
            int commWrote = await Writer.WriteAsync(client, json, doCrypt);
            App.Dbg($"end command write. sendedBytes = {commWrote}");

            return (commWrote > 0);
        }

        /// <summary>
        /// Throws when there is no login, because receiveInfo is read without a check.
        /// </summary>
        public int? GetUserId()
        {
            return GetLoginResult().receiveInfo.USERID;
        }

        /// <summary>
        /// Posts a chat message to a task through a server function and stores the returned id on
        /// the message. Image and file messages carry their bytes as Base64 in a CLOB; for every
        /// other type that parameter is an empty string.
        /// </summary>
        public async Task SendTaskMessage(int taskid, ChatMessage message)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = "begin :res:= newuis.pkg_json_server.Send_Agent_Message(:P_TASKID, :P_TYPEID, :P_TEXT, :P_FULLBYTES_B64, :P_FILENAME); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;
            comm.Request.AddParam("P_TASKID", taskid, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("P_TYPEID", ChatMessageContentTypeHelper.GetId(message.ContentType), AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("P_TEXT", message.Text, AParamType.IN, AParamDataType.CLOB);
            string b64 = string.Empty;
            if (message.ContentType == ChatMessageContentType.Image || message.ContentType == ChatMessageContentType.File)
            {
                App.Dbg("message.Bytes.Length = " + message.Bytes.Length);
                b64 = message.GetBytesBase64();
            }
            comm.Request.AddParam("P_FULLBYTES_B64", b64, AParamType.IN, AParamDataType.CLOB);
            comm.Request.AddParam("P_FILENAME", message.Filename, AParamType.IN, AParamDataType.STRING);
            // The OUT parameter receives the function's result, which is read back from
            // comm.Response.PARAMS after the call.
            comm.Request.AddParam("res", null, AParamType.OUT, AParamDataType.NUMBER);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
            }, exception =>
            {
                throw new Exception(exception.Message);
            });

            int? id = null;
            if (!succ)
            {
                id = null;
            }

            App.Dbg("comm.Do END");

            int idint = 0;
            // The first returned parameter is taken as the new message ID, so "157" becomes 157,
            // and any value that does not parse gives 0.
            bool parsed = int.TryParse(comm.Response.PARAMS[0].VALUE.ToString(), out idint);
            id = parsed ? idint : 0;

            message.ID = id;
        }

        /// <summary>
        /// Создает любое задание, например, Новое задание Агента
        /// </summary>
        /// <returns></returns>
        public async Task<int> CreateOutTask(DocTask task, int agent_id)
        {
            // Creates an outgoing task from the task's note, its PlcParams fields and its creation
            // date for the given agent. It returns the new id from the res OUT parameter, or 0.
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = "begin :res:= newuis.pkg_json_server.CreateOutTask(:p_agentid, :p_note, :PHONE, :VS, :CATEGORYID, :OPERATIONTYPEID, :BLANKTYPEID, :ISSUEREASONID, :DELEGATTYPEID, :DESCRIPTION, :AGENT_CREATE_DATE); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;
            comm.Request.AddParam("p_note", task.NOTE, AParamType.IN, AParamDataType.STRING);
            comm.Request.AddParam("PHONE", task.PlcParams.PHONE, AParamType.IN, AParamDataType.STRING);
            comm.Request.AddParam("VS", task.PlcParams.VS, AParamType.IN, AParamDataType.STRING);
            comm.Request.AddParam("CATEGORYID", task.PlcParams.CATEGORYID, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("OPERATIONTYPEID", task.PlcParams.OPERATIONTYPEID, AParamType.IN, AParamDataType.NUMBER);


            comm.Request.AddParam("BLANKTYPEID", task.PlcParams.BLANKTYPEID, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("ISSUEREASONID", task.PlcParams.ISSUEREASONID, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("DELEGATTYPEID", task.PlcParams.DELEGATTYPEID, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("DESCRIPTION", task.PlcParams.DESCRIPTION, AParamType.IN, AParamDataType.STRING);

            // CREATE_DATE is bound as DATETIME; the other PlcParams values are bound as NUMBER or
            // STRING, as declared here.
            comm.Request.AddParam("AGENT_CREATE_DATE", task.CREATE_DATE, AParamType.IN, AParamDataType.DATETIME);

            comm.Request.AddParam("p_agentid", agent_id, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("res", null, AParamType.OUT, AParamDataType.NUMBER);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw new Exception(exception.Message);
            });

            // Returns 0 when comm.Do reports failure; otherwise res is parsed as an int, and a
            // value that does not parse also gives 0.
            if (!succ)
            {
                return 0;
            }

            App.Dbg("comm.Do END");

            int i = 0;
            return int.TryParse(comm.Response.PARAMS[0].VALUE.ToString(), out i) ? i : 0;
        }


        public async Task<int> CreateTask(int doc_id, int agent_id)
        {
            // Creates a task for a document and an agent and returns the new id from res the same
            // way CreateOutTask does: 0 on failure or when the value does not parse.
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = "begin :res:= newuis.pkg_json_server.createTask(:p_docid, :p_agentid); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("p_docid", doc_id, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("p_agentid", agent_id, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("res", null, AParamType.OUT, AParamDataType.NUMBER);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                JObject jd = JObject.Parse(json);
                JArray data = jd.GetValue("DATA") as JArray;
                Login.ReceiveInfo res = JsonConvert.DeserializeObject<Login.ReceiveInfo>(data[0].ToString());
            }, exception =>
            {
                throw new Exception(exception.Message);
            });

            if (!succ)
            {
                return 0;
            }

            App.Dbg("comm.Do END");

            int i = 0;
            return int.TryParse(comm.Response.PARAMS[0].VALUE.ToString(), out i) ? i : 0;
        }


        /// <summary>
        /// Old-format blobs use their own ID and NAME for the step, and newer ones use STEP_ID and
        /// STEP_NAME; the order follows the same rule, so an old blob with ID 42 becomes step 42
        /// with order 42. cat.ID and the chosen id must have values; GetBlobs fills STEP_ID before
        /// calling this.
        /// </summary>
        public Step CreateStep(Cat cat, BlobForLoad blob)
        {
            return new Step()
            {
                Cat = cat,
                CATID = cat.ID.Value,
                ID = blob.IsOld() ? blob.ID : blob.STEP_ID,
                NAME = blob.IsOld() ? blob.NAME : blob.STEP_NAME,
                ORDER_NUM = blob.IsOld() ? blob.ID.Value : blob.STEP_ID.Value
            };
        }

        /// <summary>
        /// All old-format blobs go into one fallback category with ID 0 and order 100. Others take
        /// the ID, name and order from the blob, and the icon path only when it is not empty;
        /// CAT_ORDER must have a value.
        /// </summary>
        public Cat CreateCat(BlobForLoad blob)
        {
            Cat hcat = new Cat();
            if (blob.IsOld())
            {
                hcat.ID = 0;
                hcat.NAME = "< Без категории >";
                hcat.ORDER_NUM = 100;
            }
            else
            {
                hcat.ID = blob.CAT_ID;
                hcat.NAME = blob.CAT_NAME;
                hcat.ORDER_NUM = blob.CAT_ORDER.Value;

                if (!string.IsNullOrEmpty(blob.ICON_PATH))
                {
                    hcat.ICON_PATH = blob.ICON_PATH;
                }
            }
            return hcat;
        }


        /// <summary>
        /// Opens its own connection, sends BLOBFULL and returns the bytes of the single frame read
        /// back. It returns null when the command write sent nothing. Failures while connecting,
        /// writing or reading are rethrown with a message that names the stage.
        /// </summary>
        public async Task<byte[]> GetBlob(int? blobid)
        {
            ACommand comm = GetCommandBlobFull(blobid);

            TcpClient client;
            try
            {
                client = await GetTcpClient();
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка подключения: " + e.Message);
            }
            // The connection is closed when the method returns, on every path.
            using var connection = client;

            bool succ = false;
            try
            {
                succ = await SendACommand(client, comm);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка отправки комманды: " + e.Message);
            }
            if (!succ)
            {
                return null;
            }

            byte[] resBytes = null;
            try
            {
                await Reader.ReadAsync(client, (bytes, cou) =>
                {
                    resBytes = bytes;
                }, false, null, true);


            }
            catch (Exception e)
            {
                throw new Exception("Ошибка чтения:" + e.Message);
            }
            return resBytes;
        }


        /// <summary>
        /// Loads the photo tree of an agreement over one connection. It sends BLOBLIST2 and reads a
        /// JSON status that carries the blob list, then reads one thumbnail frame for each listed
        /// blob that has an ID, in list order. Blobs are grouped into categories and steps. It
        /// returns null when the list is missing, is not a JSON array or is empty.
        /// </summary>
        public async Task<List<Cat>> GetBlobs(int? agreeid)
        {
            ACommand comm = GetCommandBlobList2(agreeid);

            TcpClient client;
            try
            {
                client = await GetTcpClient();
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка подключения: " + e.Message);
            }
            // The connection is closed when the method returns, on every path.
            using var connection = client;

            bool succ = false;
            try
            {
                succ = await SendACommand(client, comm);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка отправки комманды: " + e.Message);
            }
            if (!succ)
            {
                return null;
            }

            AResponse aResponse;
            try
            {
                aResponse = await ReadResponse(client, false);

            }
            catch (Exception e)
            {
                throw new Exception("Ошибка чтения: " + e.Message);
            }

            if (aResponse.IsError())
            {
                throw new Exception("Ошибка команды: " + aResponse.ERRMESSAGE);
            }

            // BLOBS arrives untyped; anything other than a JArray, including null, yields null.
            if (aResponse.BLOBS?.GetType() != typeof(JArray))
            {
                return null;
            }

            JArray blobArray = aResponse.BLOBS as JArray;
            if (blobArray == null)
            {
                return null;
            }

            List<BlobForLoad> blobs;

            try
            {
                blobs = JsonConvert.DeserializeObject<List<BlobForLoad>>(blobArray.ToString());

            }
            catch (Exception e)
            {
                throw new Exception("Ошибка десериализации:" + e.Message);
            }

            if (!blobs.Any())
            {
                return null;
            }

            List<Cat> cats = new List<Cat>();

            int blobcount = 0;
            foreach (BlobForLoad b in blobs)
            {
                if (b.ID.HasValue)
                {
                    blobcount++;
                }
            }

            int counter = 0;
            foreach (BlobForLoad blob in blobs)
            {
                // Blobs without an ID are skipped and no frame is read for them, so the reads
                // below stay in step only if the server sends frames just for blobs that have IDs.
                if (!blob.ID.HasValue)
                {
                    continue; //пропустим сие сокрovище
                }

                counter++;

                // A missing category becomes 0 and a missing step becomes the blob's own ID: blob
                // 7 with neither value joins category 0 as step 7.
                if (!blob.CAT_ID.HasValue)
                {
                    blob.CAT_ID = 0;
                }
                if (!blob.STEP_ID.HasValue)
                {
                    blob.STEP_ID = blob.ID;
                }

                // The category is looked up by ID, then the step inside it. Both are created the
                // first time they are seen, so blobs with the same IDs share one entry.
                Cat cat = cats.FirstOrDefault(c => c.ID == blob.CAT_ID);
                Step step;
                if (cat != null)
                {
                    step = cat.Steps.FirstOrDefault(s => s.ID == blob.STEP_ID);
                    if (step == null)
                    {
                        step = CreateStep(cat, blob);
                        cat.Steps.Add(step);
                    }
                }
                else
                {
                    cat = CreateCat(blob);
                    step = CreateStep(cat, blob);
                    cat.Steps.Add(step);
                    cats.Add(cat);
                }

                DocPhoto photo = new DocPhoto();
                // The photo date is copied only when the server sent a value other than
                // DateTime.MinValue.
                if (blob.PHOTO_DATE != DateTime.MinValue)
                {
                    photo.CREATE_DATE = blob.PHOTO_DATE;
                }

                // A position is kept only when both coordinates are present and above zero; a zero
                // or negative coordinate drops it.
                if (blob.POS_LATITUDE != null && blob.POS_LATITUDE > 0
                                              && blob.POS_LONGITUDE != null && blob.POS_LONGITUDE > 0
                   )
                {
                    photo.Position = new Position()
                    {
                        Latitude = (double)blob.POS_LATITUDE,
                        Longitude = (double)blob.POS_LONGITUDE
                    };
                }

                try
                {
                    // Each thumbnail frame is read from the same connection and stored in
                    // ResizedBytes of the photo for this blob.
                    await Reader.ReadAsync(client, (bytes, cou) =>
                    {
                        photo.ResizedBytes = bytes;
                    }, false, null, true);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка получения миниатюры: " + e.Message);
                }

                photo.BlobId = blob.ID;
                cat.AddPhoto(photo, step);

            }

            return cats;
        }

        /// <summary>
        /// Reads one frame, decodes it as UTF-16 with Encoding.Unicode and parses it with
        /// AResponse.FromJson. It returns null if the read callback never ran.
        /// </summary>
        public async Task<AResponse> ReadResponse(TcpClient client, bool doNormilizeBytes = true)
        {
            AResponse aResponse = null;
            await Reader.ReadAsync(client, (bytes, counter) =>
            {
                string respStr = Encoding.Unicode.GetString(bytes);
                aResponse = AResponse.FromJson(respStr);
            }, doNormilizeBytes, null, true);
            return aResponse;

        }


        public void dbg(string msg)
        {
            App.Dbg(msg);
        }


        /// <summary>
        /// Reports the connectivity plugin's current state; it is async but completes
        /// synchronously.
        /// </summary>
        public async Task<bool> IsConnected()
        {
            return CrossConnectivity.Current.IsConnected;

        }
        /// <summary>
        /// True only when the device is connected and one of the active connection types is WiFi.
        /// </summary>
        public async Task<bool> IsWifiConnected()
        {
            if (!(await IsConnected()))
            {
                return false;
            }
            return CrossConnectivity.Current.ConnectionTypes.Any(type => type == ConnectionType.WiFi);

        }

        /// <summary>
        /// Uploads a signature image for a client and reports each stage through
        /// dialog.ShowLoading. It throws when there is no network, and each failing stage throws
        /// with its own message. It returns false when the command write sent no bytes.
        /// </summary>
        public async Task<bool> AttachUserSign(byte[] bytes, int clnid, IDialogService dialog)
        {
            if (!(await IsConnected()))
            {
                throw new Exception("Нет подключения к сети !");
            }

            List<BlobForSend> blobs = new List<BlobForSend>();

            // A single blob entry: SIMG equals the number of bytes SendSignToServer writes later,
            // and STHUMB is 0 because no thumbnail follows.
            BlobForSend send = new BlobForSend()
            {
                PATH = "Akt_Sign",
                SIMG = bytes.Length,
                STHUMB = 0,
                POS_LAT = 0.0,
                POS_LON = 0.0,
                CREATE_DATE = DateTime.Now
            };
            blobs.Add(send);

            var comm = new ACommand() { Request = { COMMAND = ACommandType.BLOBUPLOAD, CLNID = clnid, LOGID = GetLoginResult().receiveInfo.LOGID } };
            comm.Request.BLOBS = blobs;

            TcpClient client;
            try
            {
                await dialog.ShowLoading("Подключение к серверу..");
                client = await GetTcpClient();
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка подключения к серверу:" + e.Message);
            }
            // The connection is closed when the method returns, on every path.
            using var connection = client;

            bool sendCommRes;
            try
            {
                await dialog.ShowLoading("Отправка команды..");
                sendCommRes = await SendACommand(client, comm);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка отправка комманды:" + e.Message);
            }
            if (!sendCommRes)
            {
                return false;
            }

            dbg("считываем статус отправки комманды");
            AResponse aResponse;
            try
            {
                await dialog.ShowLoading("Получение статуса команды..");
                aResponse = await ReadResponse(client, false);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка получения статуса команды:" + e.Message);
            }
            dbg("считали");

            if (aResponse.IsError())
            {
                throw new Exception("Ошибка команды:" + aResponse.ERRMESSAGE);
            }

            // Only an OK reply leads to the upload. The client first writes an OK response back
            // with doCrypt false and then the raw bytes. A reply that is neither an error nor OK
            // makes the method return true without writing the bytes.
            if (aResponse.IsOk())
            {
                AResponse respOk = AResponse.GetOk();
                string newRespStr = respOk.ToJson();
                try
                {
                    dbg("start command write");
                    await dialog.ShowLoading("отправляем статус готовности..");
                    int commWrote = await Writer.WriteAsync(client, newRespStr, false);
                    dbg($"end command write. sendedBytes = {commWrote}");
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка готовности:" + e.Message);
                }


                await dialog.ShowLoading("Отправка подписи ...");
                try
                {
                    await SendSignToServer(bytes, client);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка отправки подписи: " + e.Message);
                }
                dbg("  Sended");
            }

            return true;
        }

        /// <summary>
        /// Posts a JPEG image as the raw request body to /scanpassport at Settings.PassportUrl,
        /// with the user id in a USER_ID header. On HTTP 200 it returns the RES field of the JSON
        /// reply as a string. An empty body or any other status throws, the latter with its code
        /// and description. It needs a login for the user id.
        /// </summary>
        public async Task<string> SendPassport(byte[] bytes, IDialogService dialog)
        {
            if (!(await IsConnected()))
            {
                throw new Exception("Нет подключения к сети !");
            }

            RestClient client = new RestClient(Settings.PassportUrl);
            RestRequest request = new RestRequest("/scanpassport", Method.POST);
            request.AddHeader("USER_ID", _loginResult.receiveInfo.USERID.ToString());
            request.AddParameter("application/jpeg", bytes, ParameterType.RequestBody);

            IRestResponse Response = await client.ExecutePostTaskAsync(request);
            if (Response.StatusCode == HttpStatusCode.OK)
            {
                if (string.IsNullOrEmpty(Response.Content))
                {
                    throw new Exception("No result");
                }

                return JToken.Parse(Response.Content)["RES"].ToString();
            }
            else
            {
                throw new Exception($"{Response.StatusCode} : {Response.StatusDescription}");
            }
        }

        /// <summary>
        /// Runs the send on the main thread through BeginInvokeOnMainThread, so subscribers handle
        /// the message there even when SendTask runs in the background.
        /// </summary>
        public void SendProgressMessage(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                MessagingCenter.Send(new ProgressMessage()
                {
                    Message = message
                }, "ProgressMessage");
            });
        }
        /// <summary>
        /// Same as SendProgressMessage for the success message that SendTask sends at its end.
        /// </summary>
        public void SendSuccessMessage(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(new SuccessMessage()
                {
                    Message = message
                }, "SuccessMessage");
            });
        }
        /// <summary>
        /// Analytics failures are caught and written to the console, so telemetry errors do not
        /// reach the caller.
        /// </summary>
        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            try
            {
                Analytics.TrackEvent(name, properties);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error on Analytics.TrackEvent {name} : {ex}");
            }
        }
        /// <summary>
        /// Any failure in crash reporting is swallowed without logging.
        /// </summary>
        public void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            try
            {
                Crashes.TrackError(exception, properties, attachments);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// False on platforms where the geolocator plugin is not supported; otherwise it returns
        /// the plugin's availability flag.
        /// </summary>
        public bool IsLocationAvailable()
        {
            if (!CrossGeolocator.IsSupported)
            {
                return false;
            }
            return CrossGeolocator.Current.IsGeolocationAvailable;
        }
        /// <summary>
        /// Reads the plugin directly, with no IsSupported check; SendTask calls it only after
        /// IsLocationAvailable returned true.
        /// </summary>
        public bool IsLocationEnabled()
        {
            return CrossGeolocator.Current.IsGeolocationEnabled;
        }

        /// <summary>
        /// Sends a task to the server: the photos when there are any, then the finish call, then
        /// for outgoing tasks the photo-count check. Progress goes out as messages. It throws when
        /// there is no network, and any failing step throws with a message naming that step. The
        /// task is marked sent and the success messages go out only after every step has passed. It
        /// returns false only when the upload command write sent nothing.
        /// </summary>
        public async Task<bool> SendTask(DocTask task)
        {
            if (!(await IsConnected()))
            {
                throw new Exception("Нет подключения к сети !");
            }

            dbg("SendTask begin");

            var blobs = task.GetBlobsForSend();
            if (blobs != null && blobs.Any())
            {
                dbg($"blobs.Count = {blobs.Count}");


                {
                    for (int i = 0; i < blobs.Count; i++)
                    {
                        var photo = blobs[i].Photo;

                        //Если требуется геолокация
                        if (photo.Position == null && photo != task.SignaturePhoto && photo.IsPositionGetted == false && photo.IsPositionGetting == true)
                        {
                            if (IsLocationAvailable() && IsLocationEnabled())
                            {
                                SendProgressMessage($"Ожидаем фотографию {i + 1} из {blobs.Count}: {photo.tmp_name} ...");

                                int delay = 500;
                                int counter = 0;
                                const int maxwait = 45000;

                                while (photo.Position == null)
                                {
                                    await Task.Delay(delay);
                                    counter += delay;
                                    if (counter >= maxwait)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                ACommand comm;
                // Incoming tasks upload by their document ID and outgoing tasks by their task ID;
                // the analytics event records which path was taken and how many blobs there were.
                if (task.Direction == TaskDirection.In)
                {
                    comm = GetCommandUploadByAgreeId(task.DOC.ID, blobs);

                    TrackEvent("upload_photos_by_agree", new Dictionary<string, string>
                    {
                        {"AgreeId", task.DOC.ID?.ToString() },
                        {"BlobsCount", blobs.Count.ToString() },
                        {"SomeId", comm.Request.SOMEID?.ToString()}
                    });
                }
                else
                {
                    comm = GetCommandUploadByTaskId(task.ID, blobs);
                    TrackEvent("upload_photos_by_task", new Dictionary<string, string>
                    {
                        {"TaskId", !task.IsReal ? "" : task.ID?.ToString() },
                        {"BlobsCount", blobs.Count.ToString() },
                       { "SomeId", comm.Request.SOMEID?.ToString()}
                    });
                }

                TcpClient client;
                try
                {
                    SendProgressMessage("Подключение к серверу..");
                    client = await GetTcpClient();
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка подключения к серверу:" + e.Message);
                }
                // The connection is closed when the upload ends, on every path.
                using var connection = client;

                bool sendCommRes;
                try
                {
                    SendProgressMessage("Отправка команды..");
                    sendCommRes = await SendACommand(client, comm);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка отправка комманды:" + e.Message);
                }
                if (!sendCommRes)
                {
                    return false;
                }

                dbg("считываем статус отправки комманды");
                AResponse aResponse;
                try
                {
                    SendProgressMessage("Получение статуса команды..");
                    aResponse = await ReadResponse(client, false);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка получения статуса команды:" + e.Message);
                }
                dbg("считали");

                if (aResponse.IsError())
                {
                    throw new Exception("Ошибка команды:" + aResponse.ERRMESSAGE);
                }

                // Same exchange as in AttachUserSign. After the OK answer the photos go out one by
                // one in blob order, and SendPhotoToServer reads the server's response after each
                // one.
                if (aResponse.IsOk())
                {
                    AResponse respOk = AResponse.GetOk();
                    string newRespStr = respOk.ToJson();
                    try
                    {
                        dbg("start command write");
                        SendProgressMessage("Отправляем статус готовности..");
                        int commWrote = await Writer.WriteAsync(client, newRespStr, false);
                        dbg($"end command write. sendedBytes = {commWrote}");
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Ошибка готовности:" + e.Message);
                    }

                    for (int i = 0; i < blobs.Count; i++)
                    {
                        var photo = blobs[i].Photo;

                        SendProgressMessage($"Отправка фото {i + 1} из {blobs.Count}: {photo.tmp_name} ...");

                        try
                        {
                            await SendPhotoToServer(photo, client);
                            // Photos are marked one at a time, so after a failure the ones already
                            // sent stay marked.
                            photo.IsSended = true;
                        }
                        catch (Exception e)
                        {
                            throw new Exception($"Ошибка отправки фото {i + 1} из {blobs.Count}: {photo.tmp_name} : {e.Message}");
                        }

                        dbg("  Sended");
                    }

                }

            }

            // This step runs even when there were no blobs, so a task without photos only gets its
            // finish call.
            try
            {
                App.Dbg("begin FInishTask");
                SendProgressMessage("Завершение задания..");
                await FinishTask(task);
                App.Dbg("end FinishTask");
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка завершения таска: " + e.Message);
            }


            try
            {
                // Outgoing tasks are checked against the number of photos sent, 0 when there were
                // no blobs.
                if (task.Direction == TaskDirection.Out)
                {
                    App.Dbg("begin CheckOutTask");
                    SendProgressMessage("Проверка задания..");
                    var taskid = task.ID.Value;
                    var countPhoto = 0;
                    if (blobs != null)
                    {
                        countPhoto = blobs.Count;
                    }

                    await CheckOutTask(taskid, countPhoto);
                    App.Dbg("end CheckOutTask");
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            dbg("SendTask end");

            // Reached only after every server step above succeeded; any failure throws before the
            // local state changes.
            task.SetSended();


            SendSuccessMessage("Отправлено !");

            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(new FinishSendTaskMessage(), "FinishSendTaskMessage");
            });

            return true;
        }

        /// <summary>
        /// Calls the CheckOutTask procedure with the task id and the photo count. Failures are
        /// wrapped, and a false result from comm.Do throws as well.
        /// </summary>
        public async Task CheckOutTask(int taskid, int photo_count)
        {
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = $"begin newuis.pkg_json_server.CheckOutTask(:p_taskid, :p_photo_count); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("p_taskid", taskid, AParamType.IN, AParamDataType.NUMBER);
            comm.Request.AddParam("p_photo_count", photo_count, AParamType.IN, AParamDataType.NUMBER);

            // Отправляем команду
            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception("Ошибка проверки таска: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw new Exception("Ошибка проверки таска: " + exception.Message);
            }
            );

            if (!succ)
            {
                throw new Exception("Ошибка проверки таска");
            }

            App.Dbg("comm.Do END");

        }

        /// <summary>
        /// Writes the raw signature bytes through the stream from Base.Current.GetStream when it
        /// returns one, otherwise through the plain NetworkStream, and then reads one upload
        /// response.
        /// </summary>
        public async Task SendSignToServer(byte[] bytes, TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            Stream writeStream = Base.Current.GetStream(client);
            if (writeStream == null)
            {
                writeStream = stream;
            }

            await writeStream.WriteAsync(bytes, 0, bytes.Length);

            //обработку быстрого доступа не делаем, а просто считываем ответ заливки
            await ReadSendResponse(client);
        }

        /// <summary>
        /// Sends the last crash log to the server when there is one and does nothing otherwise.
        /// GetLastCrashReport deletes the file while reading it, before this send; send failures
        /// throw. It needs a login.
        /// </summary>
        public async Task SendLastCrashReport()
        {
            string rep = GetLastCrashReport();
            if (string.IsNullOrEmpty(rep))
            {
                return;
            }

            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.SQL;
            comm.Request.SQL = @"begin newuis.pkg_json_server.SendCrashReport(:p_text); end;";
            comm.Request.LOGID = GetLoginResult().receiveInfo.LOGID;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("p_text", rep, AParamType.IN, AParamDataType.CLOB);

            bool succ = await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception("Ошибка отправки CrashReport'а: " + aResponse.ERRMESSAGE);
                }
            }, item =>
            {
            }, exception =>
            {
                throw new Exception("Ошибка отправки CrashReport'а: " + exception.Message);
            }
            );

            if (!succ)
            {
                throw new Exception("Ошибка отправки CrashReport'а");
            }

            App.Dbg("comm.Do END");

        }

        /// <summary>
        /// Reads Fatal.log from the personal folder and deletes it right away, so each report is
        /// returned only once. A missing file or any IO error gives null.
        /// </summary>
        public string GetLastCrashReport()
        {
            try
            {
                var lastReportPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Fatal.log");
                if (!File.Exists(lastReportPath))
                {
                    return null;
                }
                string res = File.ReadAllText(lastReportPath);
                File.Delete(lastReportPath);
                return res;

            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot GetCrashReport: " + e);
                return null;
            }
        }

        /// <summary>
        /// Reads one upload response, decodes it as UTF-16 and deserializes it with JsonConvert. A
        /// server error becomes an exception inside the callback, which is logged here and
        /// rethrown. A successful response is only logged.
        /// </summary>
        public async Task ReadSendResponse(TcpClient client)
        {
            AResponse resp = null;
            try
            {
                await Reader.ReadAsync(client, (bytes, counter) =>
                {
                    string respStr = Encoding.Unicode.GetString(bytes);
                    resp = JsonConvert.DeserializeObject<AResponse>(respStr);

                    if (resp.IsError())
                    {
                        throw new Exception(resp.ERRMESSAGE);
                    }
                }, false, null, true);
            }
            catch (Exception e)
            {
                App.Dbg(e.Message);
                throw;
            }
            if (resp != null)
            {
                App.Dbg(resp);
            }
        }


        /// <summary>
        /// Writes the resized image and then the thumbnail when it is not empty, both on the chosen
        /// stream, and afterwards reads one upload response. ResizedBytes must not be null.
        /// </summary>
        public async Task SendPhotoToServer(DocPhoto foto, TcpClient client)
        {
            NetworkStream stream = client.GetStream();

            var respBytesLength = foto.ResizedBytes.Length;
            App.Dbg("resized bytes length = " + respBytesLength);

            Stream writeStream = Base.Current.GetStream(client);
            if (writeStream == null)
            {
                writeStream = stream;
            }

            await writeStream.WriteAsync(foto.ResizedBytes, 0, respBytesLength);

            if (foto.ThumbBytes != null && foto.ThumbBytes.Length > 0)
            {
                respBytesLength = foto.ThumbBytes.Length;

                App.Dbg("thumb bytes length = " + respBytesLength);
                await writeStream.WriteAsync(foto.ThumbBytes, 0, foto.ThumbBytes.Length);
            }

            App.Dbg("begin read send response");
            await ReadSendResponse(client);
            App.Dbg("end read send response");
        }




        /// <summary>
        /// Any failure, such as a missing login or user, counts as not a developer.
        /// </summary>
        public bool IsDeveloper()
        {
            try
            {
                return GetLoginResult().receiveInfo.USER.HasRole("developer");
            }
            catch (Exception e)
            {
                App.Dbg(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Requests a task report as HTML with ONLYDATA 0 and the task id as TASKID. It returns the
        /// raw bytes of the last data item received, or null when none arrived; errors are thrown
        /// from the callbacks.
        /// </summary>
        public async Task<byte[]> GetAkt(DocTask task)
        {
            string reportname = string.Empty;
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = reportname;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.HTML };
            comm.Request.ONLYDATA = 0;
            comm.Request.AddParam("TASKID", task.ID, AParamType.IN, AParamDataType.NUMBER);

            byte[] repBytes = null;

            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                repBytes = item.Bytes;
            }, exception =>
            {
                throw exception;
            });


            return repBytes;
        }

        /// <summary>
        /// Requests a task report as PDF and fills the mail fields of the request with the
        /// recipients, subject and body. The item and the boolean from comm.Do are only logged;
        /// errors are thrown.
        /// </summary>
        public async Task SendAkt(DocTask task, string subj, string text, string[] mail)
        {
            string reportname = string.Empty;
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = reportname;
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.PDF };
            comm.Request.ONLYDATA = 0;
            comm.Request.HANDLERTYPEID = 1;
            comm.Request.MAILLIST = mail;
            comm.Request.DONTSENDIFEMPTY = 0;
            comm.Request.SENDERTYPEID = 1;
            comm.Request.MAILSUBJECT = subj;
            comm.Request.MAILBODY = text;
            comm.Request.ADDPARAMSTOBODY = -1;
            comm.Request.SENDSMS = 0;
            comm.Request.AddParam("TASKID", task.ID, AParamType.IN, AParamDataType.NUMBER);

            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
            }, exception =>
            {
                throw exception;
            }),
            true);

        }

        /// <summary>
        /// Runs the named query Docs_GetUndwr for a document id and returns its DATA array as a
        /// list, or null when no data item arrived.
        /// </summary>
        public async Task<List<DocUndwr>> GetDocUndwr(int p_docid)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            ACommand comm = new ACommand();
            comm.Request.COMMAND = ACommandType.GET;
            comm.Request.CODE = "Docs_GetUndwr";
            comm.Request.EXPSTYLES = new AExportStyle[] { AExportStyle.JSON };
            comm.Request.ONLYDATA = -1;

            comm.Request.AddParam("DOCID", p_docid);

            List<DocUndwr> undwrs = null;

            // Отправляем команду
            App.Dbg(
            await comm.Do(aResponse =>
            {
                if (aResponse.IsError())
                {
                    throw new Exception(aResponse.ERRMESSAGE);
                }
            }, item =>
            {
                string json = Reader.StringFromBytes(item.Bytes);
                var jd = JObject.Parse(json);

                JArray data = jd.GetValue("DATA") as JArray;

                undwrs = JsonConvert.DeserializeObject<List<DocUndwr>>(data.ToString());
            }, exception =>
            {
                throw exception;
            })
            );
            return undwrs;
        }

        /// <summary>
        /// Appends the cached incoming tasks to the list, creating the list if needed.
        /// KeyNotFoundException and ArgumentNullException count as no cache and are only logged. A
        /// null result and any other error throw with an IN cache error message, which
        /// GetTaskListIn does not catch.
        /// </summary>
        public async Task GetCacheIn()
        {
            try
            {
                List<DocTask>? fromCache = await FreshIOC.Container.Resolve<ICacheService>().GetTaskListIn();
                if (fromCache == null)
                {
                    throw new Exception("fromCache is null");
                }

                JustGetTaskList().AddRange(fromCache);
            }
            catch (KeyNotFoundException)
            {
                App.Dbg("Cache not found !");
            }
            catch (ArgumentNullException)
            {
                App.Dbg("Cache not found !");
            }
            catch (Exception e)
            {
                App.Dbg("Get cache exception: " + e.Message + " : " + e);
                App.Dbg("Exception source = " + e.Source + ". Fullname = " + e.GetType().FullName);
                throw new Exception("Ошибка чтения кэша IN: " + e.Message);
            }
        }


        /// <summary>
        /// Appends the cached outgoing tasks to the list, creating it if needed. A null result from
        /// the cache makes AddRange throw ArgumentNullException, which ends in the no-cache branch
        /// instead of an error.
        /// </summary>
        public async Task GetCacheOut()
        {
            try
            {
                List<DocTask>? fromCache = await FreshIOC.Container.Resolve<ICacheService>().GetTaskListOut();
                JustGetTaskListOut().AddRange(fromCache);
            }
            catch (KeyNotFoundException)
            {
                App.Dbg("Cache not found !");
            }
            catch (ArgumentNullException)
            {
                App.Dbg("Cache not found !");
            }
            catch (Exception e)
            {
                App.Dbg("Get cache exception: " + e.Message + " : " + e);
                App.Dbg("Exception source = " + e.Source + ". Fullname = " + e.GetType().FullName);
                throw new Exception("Ошибка чтения кэша: " + e.Message);
            }

        }

        /// <summary>
        /// Setting IsPresented on the menu's MDPage opens its side menu; HideMenu sets it to false
        /// to close it.
        /// </summary>
        public void ShowMenu()
        {
            Base.Current.GetMenu().MDPage.IsPresented = true;

        }

        public void HideMenu()
        {
            Base.Current.GetMenu().MDPage.IsPresented = false;

        }
    }
}
