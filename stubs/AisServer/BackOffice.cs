// The back office's stand-in: the app's TCP protocol over TLS 1.2 on port 11115 and the passport scan endpoint on 8043.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LorbeRo.Models.ChatModels;
using LorbeRo.Models.TaskModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaltaRex.Models;
using TaltaRex.Models.TaskModels;
using TaltaRex.Protocol;
using TaltaRex.Services;

namespace AisServer
{
    /// <summary>
    /// The back office: Start binds the ports and serves until Stop. State holds its data; lock it
    /// to read it while the server runs.
    /// </summary>
    public class BackOffice
    {
        public static readonly string Dir = AppContext.BaseDirectory;
        public State State { get; }
        public TextWriter Out { get; }

        readonly X509Certificate2 cert = X509Certificate2.CreateFromPemFile(Path.Combine(Dir, "cert.pem"), Path.Combine(Dir, "key.pem"));
        readonly FendabexCryptService crypt = new FendabexCryptService();
        readonly JsonSerializerSettings jss = new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ss" };
        CancellationTokenSource cts;
        List<TcpListener> listeners;
        List<Task> loops;

        public BackOffice(TextWriter output = null, string dataFile = null)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Out = TextWriter.Synchronized(output ?? Console.Out);
            State = new State(dataFile ?? Path.Combine(Dir, "data.json"), Out);
        }

        public void Start(int port = 11115, int passportPort = 8043)
        {
            cts = new CancellationTokenSource();
            listeners = new List<TcpListener>();
            loops = new List<Task>
            {
                Listen(port, SslProtocols.Tls12, Serve),
                Listen(passportPort, SslProtocols.None, ServePassport)
            };
            Out.WriteLine($"Бэк-офис слушает порты {port} (TLS 1.2) и {passportPort} (HTTPS)");
        }

        public void Stop()
        {
            cts.Cancel();
            listeners.ForEach(l => l.Stop());
            Task.WaitAll(loops.ToArray());
        }

        Task Listen(int port, SslProtocols protocols, Func<Stream, Task> serve)
        {
            var listener = new TcpListener(IPAddress.IPv6Any, port);
            listener.Server.DualMode = true;
            listener.Start();
            listeners.Add(listener);
            return Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync(cts.Token);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    _ = Task.Run(async () =>
                    {
                        using (client)
                        using (var ssl = new SslStream(client.GetStream()))
                        {
                            try
                            {
                                await ssl.AuthenticateAsServerAsync(cert, false, protocols, false);
                                await serve(ssl);
                            }
                            catch (Exception e)
                            {
                                Out.WriteLine("Соединение оборвано: " + e.Message);
                            }
                        }
                    });
                }
            });
        }

        #region framing

        async Task<byte[]> ReadFrame(Stream s)
        {
            var head = new byte[4];
            await s.ReadExactlyAsync(head, cts.Token);
            var body = new byte[BitConverter.ToInt32(head, 0)];
            await s.ReadExactlyAsync(body, cts.Token);
            return body;
        }

        /// <summary>
        /// The length and the bytes go out in one write: the phone reads the length with one read.
        /// </summary>
        static async Task WriteFrame(Stream s, byte[] body)
        {
            var frame = new byte[4 + body.Length];
            BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            await s.WriteAsync(frame);
            await s.FlushAsync();
        }

        /// <summary>
        /// A status frame: UTF-16 JSON, compressed and encrypted, or plain in the photo exchange.
        /// </summary>
        Task WriteResponse(Stream s, AResponse response, bool crypted)
        {
            var bytes = Transfer.Writer.StringToBytes(response.ToJson());
            return WriteFrame(s, crypted ? crypt.EncryptBytes(bytes) : bytes);
        }

        static AResponse Error(string message)
        {
            return new AResponse { STATE = AisResponseState.ERROR, ERRMESSAGE = message };
        }

        #endregion

        #region protocol

        /// <summary>
        /// One request per connection: the reply, then the end marker, then the connection closes.
        /// </summary>
        async Task Serve(Stream s)
        {
            var json = Encoding.Unicode.GetString(crypt.DecryptBytes(await ReadFrame(s)));
            // ARequest's constructor asks the phone's services for the session; the back office has
            // none, so the request is filled without it.
            var req = (ARequest)RuntimeHelpers.GetUninitializedObject(typeof(ARequest));
            JsonConvert.PopulateObject(json, req, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (req.CODE != "GetAgentUpdates")
            {
                Out.WriteLine($"<- {req.COMMAND} {req.CODE}{Proc(req)} LOGID={req.LOGID}");
            }

            if (req.COMMAND == ACommandType.BLOBUPLOAD)
            {
                await Upload(s, req);
                return;
            }

            var response = AResponse.GetOk();
            string data = null;
            try
            {
                lock (State)
                {
                    if (req.COMMAND == ACommandType.GET)
                    {
                        data = JsonConvert.SerializeObject(new DataResponse<object> { Data = Get(req).ToList() }, jss);
                        response.FILELIST = new[] { "DATA.json" };
                    }
                    else if (req.COMMAND == ACommandType.SQL)
                    {
                        var res = Sql(req, Proc(req), State.GetSession(req.LOGID));
                        response.PARAMS = new List<AParam>();
                        if (req.SQL.Contains(":res:="))
                        {
                            response.PARAMS.Add(new AParam("res", res, AParamType.OUT, AParamDataType.NUMBER));
                        }
                    }
                    else if (req.COMMAND == ACommandType.PING)
                    {
                        State.GetSession(req.LOGID);
                    }
                    else
                    {
                        throw new Exception($"Команда {req.COMMAND} не поддерживается");
                    }
                }
            }
            catch (Exception e)
            {
                Out.WriteLine("-> ERROR " + e.Message);
                response = Error(e.Message);
                data = null;
            }
            await WriteResponse(s, response, true);
            if (data != null)
            {
                await WriteFrame(s, crypt.EncryptBytes(Encoding.GetEncoding(1251).GetBytes(data)));
            }
            await WriteFrame(s, new byte[0]);
        }

        static string Proc(ARequest req)
        {
            return req.SQL == null ? "" : Regex.Match(req.SQL, @"pkg_json_server\.(\w+)\s*\(", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        static string P(ARequest req, string name)
        {
            var value = req.PARAMS?.FirstOrDefault(p => string.Equals(p.NAME, name, StringComparison.OrdinalIgnoreCase))?.VALUE;
            return value == null || value.ToString() == "" ? null : value.ToString().Trim();
        }

        static int? I(ARequest req, string name)
        {
            return int.TryParse(P(req, name), out var i) ? i : (int?)null;
        }

        static DateTime? D(ARequest req, string name, string format)
        {
            return DateTime.TryParseExact(P(req, name), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && d.Year > 1 ? d : (DateTime?)null;
        }

        IEnumerable<object> Get(ARequest req)
        {
            if (req.CODE == "DoLoginEx" || req.CODE == "DoLogin")
            {
                return new[] { State.Login(P(req, "LOGIN"), P(req, "PASS"), P(req, "TOKEN"), P(req, "CONFIRM_CODE"), P(req, "DO_CONFIRM") is "1" or "True" or "true", req.CODE == "DoLogin", P(req, "DEVICEIN_ID")) };
            }
            var session = State.GetSession(req.LOGID);
            var agent = session.Agent;
            switch (req.CODE)
            {
                case "GetTaskList":
                    return State.IncomingTasks(agent.USER.CLNID, I(req, "LAST_ID") ?? 0).Select(TaskRow);
                case "Docs_GetLast":
                    return State.LastDocs(agent, I(req, "dcount") ?? 10);
                case "Docs_Find":
                case "Docs_Find2":
                    return State.FindDocs(P(req, "doc_id"), D(req, "signdate_from", "dd.MM.yyyy"), D(req, "signdate_till", "dd.MM.yyyy"), P(req, "fam"), P(req, "im"), P(req, "ot"),
                        P(req, "npolis"), P(req, "enp"), D(req, "dr", "dd.MM.yyyy"), I(req, "dcount") ?? 100);
                case "DocByEnp":
                    return State.Docs.Where(d => d.ENP == P(req, "P_ENP"));
                case "GetPvpList":
                    return State.Seed.PVP;
                case "GetAgentUpdates":
                    return Updates(session, I(req, "P_STATE_LASTID") ?? 0, I(req, "P_MSG_LASTID") ?? 0, I(req, "P_MIN_TASKID") ?? 0);
                default:
                    throw new Exception($"Неизвестный набор данных {req.CODE}");
            }
        }

        /// <summary>
        /// An incoming task as the phone reads it: the application and the product's scenario.
        /// </summary>
        DocTask TaskRow(TaskRec t)
        {
            var doc = State.GetDoc(t.DOCID);
            return new DocTask
            {
                ID = t.ID, Direction = t.DIRECTION, State = t.STATE, DOC = doc, SCENARIO = State.ScenarioOf(doc), NOTE = t.NOTE, CREATE_DATE = t.CREATE_DATE
            };
        }

        /// <summary>
        /// State changes and operator messages newer than the phone's, on the user's outgoing tasks from
        /// minTaskId on, and the operators' statistics as they are now (a live figure, sent with every reply).
        /// </summary>
        IEnumerable<object> Updates(Session session, int stateLastId, int msgLastId, int minTaskId)
        {
            var tasks = State.Tasks.Where(t => t.DIRECTION == TaskDirection.Out && t.AGENTID == session.Agent.USER.CLNID && t.ID >= minTaskId).Select(t => t.ID).ToList();
            var states = State.StateLog.Where(l => l.ID > stateLastId && tasks.Contains(l.TASK_ID)).ToList();
            var messages = State.Messages.Where(m => m.ID > msgLastId && m.Direction == ChatMessageDirection.Incoming && tasks.Contains(m.TASK_ID.Value)).ToList();
            if (states.Any() || messages.Any())
            {
                Out.WriteLine($"-> {session.Agent.LOGIN}: состояний {states.Count}, сообщений {messages.Count}");
            }
            return new[] { new AgentUpdates { STATES = states, MESSAGES = messages, STAT = State.Stat } };
        }

        object Sql(ARequest req, string proc, Session session)
        {
            var agent = session.Agent;
            switch (proc)
            {
                case "Logoff":
                    State.Logoff(session);
                    return null;
                case "SendToken":
                    agent.PushToken = P(req, "P_TOKEN");
                    return null;
                case "createTask":
                    return State.CreateTask(I(req, "p_docid"), agent);
                case "CreateOutTask":
                    var plc = new PlcParams
                    {
                        PHONE = P(req, "PHONE"), VS = P(req, "VS"), DESCRIPTION = P(req, "DESCRIPTION"), CATEGORYID = I(req, "CATEGORYID"), OPERATIONTYPEID = I(req, "OPERATIONTYPEID"),
                        BLANKTYPEID = I(req, "BLANKTYPEID"), ISSUEREASONID = I(req, "ISSUEREASONID"), DELEGATTYPEID = I(req, "DELEGATTYPEID")
                    };
                    return State.CreateOutTask(agent, P(req, "p_note"), plc, D(req, "AGENT_CREATE_DATE", "yyyy-MM-ddTHH:mm:ss"));
                case "FinishTask":
                    State.FinishTask(State.GetTask(I(req, "p_taskid"), agent), TaskDirection.In);
                    return null;
                case "FinishOutTask":
                    State.FinishTask(State.GetTask(I(req, "p_taskid"), agent), TaskDirection.Out);
                    return null;
                case "CheckOutTask":
                    State.CheckOutTask(State.GetTask(I(req, "p_taskid"), agent), I(req, "p_photo_count") ?? 0);
                    return null;
                case "Close_OutTask":
                    State.CloseOutTask(State.GetTask(I(req, "p_taskid"), agent));
                    return null;
                case "CancelTask":
                    State.CancelTask(State.GetTask(I(req, "p_taskid"), agent), P(req, "p_reason"));
                    return null;
                case "GivePolicy":
                    State.GivePolicy(I(req, "P_DOCID"));
                    return null;
                case "Send_Agent_Message":
                    var b64 = P(req, "P_FULLBYTES_B64");
                    var msg = State.AddMessage(State.GetTask(I(req, "P_TASKID"), agent), ChatMessageDirection.Outgoing, ChatMessageContentTypeHelper.FromId(I(req, "P_TYPEID") ?? 1),
                        P(req, "P_TEXT"), b64 == null ? null : Convert.FromBase64String(b64), P(req, "P_FILENAME"), agent.USER.NAME);
                    Out.WriteLine($"Сообщение {msg.ID} по заданию {msg.TASK_ID} от {agent.LOGIN}: {msg.Text}{msg.Filename}");
                    return msg.ID;
                case "SendCrashReport":
                    Out.WriteLine($"Отчёт о сбое от {agent.LOGIN}: {P(req, "p_text")?.Split('\n')[0].Trim()}");
                    return null;
                default:
                    throw new Exception($"Неизвестная процедура {proc}");
            }
        }

        /// <summary>
        /// BLOBUPLOAD: status, the phone's OK, then per photo its raw bytes (image, then thumbnail)
        /// and a status each. Replies here are plain UTF-16 JSON.
        /// </summary>
        async Task Upload(Stream s, ARequest req)
        {
            List<BlobForSend> blobs;
            Agent agent;
            try
            {
                lock (State)
                {
                    agent = State.GetSession(req.LOGID).Agent;
                    if (req.AGREEID != null) State.GetDoc(req.AGREEID);
                    else if (req.TASKID != null) State.GetTask(req.TASKID, agent);
                    else if (req.CLNID != agent.USER.CLNID) throw new Exception("Не указано, к чему относятся фото");
                }
                blobs = ((JArray)req.BLOBS).ToObject<List<BlobForSend>>();
            }
            catch (Exception e)
            {
                await WriteResponse(s, Error(e.Message), false);
                return;
            }
            await WriteResponse(s, AResponse.GetOk(), false);
            var ok = AResponse.FromJson(Encoding.Unicode.GetString(await ReadFrame(s)));
            if (!ok.IsOk())
            {
                return;
            }
            foreach (var info in blobs)
            {
                var blob = new BlobRec { Info = info, AGREEID = req.AGREEID, TASKID = req.TASKID, CLNID = req.CLNID, AgentId = agent.USER.CLNID.Value, Img = new byte[info.SIMG], Thumb = new byte[info.STHUMB] };
                await s.ReadExactlyAsync(blob.Img, cts.Token);
                await s.ReadExactlyAsync(blob.Thumb, cts.Token);
                lock (State)
                {
                    State.AddBlob(blob);
                }
                Out.WriteLine($"Фото {info.ID} ({info.PATH}, {info.SIMG} байт) к {(req.AGREEID != null ? "заявке " + req.AGREEID : req.TASKID != null ? "заданию " + req.TASKID : "агенту " + req.CLNID)}");
                await WriteResponse(s, AResponse.GetOk(), false);
            }
        }

        #endregion

        #region passport

        /// <summary>
        /// POST /ords/rest/bot/scanpassport with header USER_ID and a picture as the body; answers
        /// {"RES":"&lt;task id&gt;"}, or "0" for a body that is not a picture.
        /// </summary>
        async Task ServePassport(Stream s)
        {
            var head = new List<byte>();
            var one = new byte[1];
            while (!(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n'))
            {
                await s.ReadExactlyAsync(one, cts.Token);
                head.Add(one[0]);
            }
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
            var headers = lines.Skip(1).Where(l => l.Contains(':')).ToDictionary(l => l.Split(':')[0].Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
            var start = lines[0].Split(' ');
            string status = "200 OK", answer = null;

            if (start[0] != "POST" || !Regex.Replace(start[1], "/+", "/").EndsWith("/ords/rest/bot/scanpassport"))
            {
                status = "404 Not Found";
            }
            else if (!headers.TryGetValue("Content-Length", out var length))
            {
                status = "411 Length Required";
            }
            else
            {
                if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    await s.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                }
                var body = new byte[int.Parse(length)];
                await s.ReadExactlyAsync(body, cts.Token);
                headers.TryGetValue("USER_ID", out var userId);
                lock (State)
                {
                    var agent = State.Users.FirstOrDefault(u => u.USERID.ToString() == userId);
                    if (agent == null)
                    {
                        status = "403 Forbidden";
                    }
                    else
                    {
                        answer = JsonConvert.SerializeObject(new { RES = State.AddPassport(agent, body).ToString() });
                    }
                }
            }
            var content = Encoding.UTF8.GetBytes(answer ?? status);
            await s.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: {(answer != null ? "application/json" : "text/plain")}; charset=utf-8\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n"));
            await s.WriteAsync(content);
            await s.FlushAsync();
        }

        #endregion
    }
}
