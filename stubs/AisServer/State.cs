// The back office's stand-in: its data in memory (users, sessions, applications, tasks, messages, photos), seeded from data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LorbeRo.Models;
using LorbeRo.Models.ChatModels;
using LorbeRo.Models.TaskModels;
using Newtonsoft.Json;
using TaltaRex.Models;
using TaltaRex.Models.TaskModels;

namespace AisServer
{
    /// <summary>
    /// A user of the phone app: login, password as the phone sends it (base64 of MD5), whether a
    /// login needs a confirmation code, and the profile the login returns.
    /// </summary>
    public class Agent
    {
        public string LOGIN { get; set; }
        public string PASS { get; set; }
        public bool CONFIRM { get; set; }
        public int USERID { get; set; }
        public int CAN_OUT_TASK { get; set; }
        public int CAN_DEVELOPE { get; set; }
        public User USER { get; set; }
        [JsonIgnore] public string PendingCode;
        [JsonIgnore] public string PushToken;
    }

    public class Session
    {
        public int LOGID;
        public Agent Agent;
        public string DeviceId;
        public bool Ended;
    }

    /// <summary>
    /// A task as the back office keeps it. Incoming tasks point at an application; outgoing tasks
    /// carry the agent's request parameters.
    /// </summary>
    public class TaskRec
    {
        public int ID { get; set; }
        public TaskDirection DIRECTION { get; set; }
        public DocTaskState STATE { get; set; }
        public int AGENTID { get; set; }
        public int? DOCID { get; set; }
        /// <summary>Made by the agent's createTask: the phone has it already, so GetTaskList leaves it out.</summary>
        public bool BY_AGENT { get; set; }
        public string NOTE { get; set; }
        public DateTime CREATE_DATE { get; set; }
        public string OPERATOR_NAME { get; set; }
        public string OPERATOR_PHONE { get; set; }
        public PlcParams PARAMS { get; set; }
        public bool Finished;
    }

    public class BlobRec
    {
        public BlobForSend Info;
        public int? AGREEID, TASKID, CLNID;
        public int AgentId;
        public byte[] Img, Thumb;
    }

    public class PassportRec
    {
        public int ID;
        public int USERID;
        public byte[] Bytes;
        public DateTime Date;
        public int? TASKID;
    }

    public class Seed
    {
        public List<Agent> USERS { get; set; }
        public List<CLN_CLIENTS> CLIENTS { get; set; }
        public Login.ReceiveInfo SETTINGS { get; set; }
        public List<Scenario> SCENARIOS { get; set; }
        public List<DocInfo> DOCS { get; set; }
        public List<TaskRec> TASKS { get; set; }
        public List<PvpInfo> PVP { get; set; }
        public OperatorsStat STAT { get; set; }
    }

    /// <summary>
    /// Everything the back office knows. Ids rise per kind; lists stay in id order. Callers lock
    /// the instance while they read or change it.
    /// </summary>
    public class State
    {
        public const string StateNew = "1", StateSigned = "2", StateIssued = "3";

        public Seed Seed;
        public List<Agent> Users => Seed.USERS;
        public List<DocInfo> Docs => Seed.DOCS;
        public List<TaskRec> Tasks => Seed.TASKS;
        public OperatorsStat Stat => Seed.STAT;
        public List<Session> Sessions = new List<Session>();
        public List<AgentUpdates.TaskStateLog> StateLog = new List<AgentUpdates.TaskStateLog>();
        public List<ChatMessage> Messages = new List<ChatMessage>();
        public List<BlobRec> Blobs = new List<BlobRec>();
        public List<PassportRec> Passports = new List<PassportRec>();
        public TextWriter Out;

        int lastLogId, lastStateLogId, lastMsgId, lastBlobId, lastPassportId, lastTaskId, lastDocId;
        readonly Random random = new Random();

        public State(string dataFile, TextWriter output)
        {
            Out = output;
            Seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(dataFile));
            foreach (var agent in Users)
            {
                agent.USER.CLN = Seed.CLIENTS.First(c => c.ID == agent.USER.CLNID);
            }
            lastTaskId = Tasks.Max(t => t.ID);
            lastDocId = Docs.Max(d => d.ID.Value);
            // The seed's dates move so that its latest application is signed today: the phone's
            // search looks at the last month by default.
            var shift = DateTime.Today - Docs.Max(d => d.SIGNDATE).Date;
            Docs.ForEach(d => d.SIGNDATE += shift);
            Tasks.ForEach(t => t.CREATE_DATE += shift);
        }

        public static string B64Md5(string text)
        {
            return Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        #region login

        /// <summary>
        /// The saved-login token: follows from the login and the password, so it outlives a restart
        /// of the back office and ends when the password changes.
        /// </summary>
        public static string TokenOf(Agent agent)
        {
            return B64Md5("token:" + agent.LOGIN + ":" + agent.PASS);
        }

        /// <summary>
        /// DoLoginEx: password or saved token; a user with CONFIRM gets DO_CONFIRM=1 and a code by
        /// "SMS" (printed here) on a password login, and must send it back in CONFIRM_CODE.
        /// DoLogin (legacy): on success the code travels in CONFIRM_CODE and the phone compares it.
        /// </summary>
        public Login.ReceiveInfo Login(string login, string pass, string token, string confirmCode, bool doConfirm, bool legacy, string deviceId)
        {
            var agent = Users.FirstOrDefault(u => string.Equals(u.LOGIN, login?.Trim(), StringComparison.OrdinalIgnoreCase));
            bool byToken = string.IsNullOrEmpty(pass) && !string.IsNullOrEmpty(token);
            if (agent == null || (byToken ? token != TokenOf(agent) : pass != agent.PASS))
            {
                return new Login.ReceiveInfo { LOGERROR = 1, ERRMSG = byToken && agent != null ? "Сохранённый вход недействителен, войдите с паролем" : "Неверное имя пользователя или пароль" };
            }

            string code = null;
            if (!legacy && agent.CONFIRM && !byToken)
            {
                if (string.IsNullOrEmpty(confirmCode))
                {
                    agent.PendingCode = SendCode(agent);
                    return new Login.ReceiveInfo { LOGERROR = 1, DO_CONFIRM = 1, ERRMSG = $"Введите код из СМС, отправленного на номер {agent.USER.MOBILE}" };
                }
                if (confirmCode != agent.PendingCode)
                {
                    return new Login.ReceiveInfo { LOGERROR = 2, ERRMSG = "Неверный код подтверждения" };
                }
                agent.PendingCode = null;
            }
            if (legacy && (agent.CONFIRM || doConfirm))
            {
                code = SendCode(agent);
            }

            var session = new Session { LOGID = ++lastLogId, Agent = agent, DeviceId = deviceId };
            Sessions.Add(session);
            var info = JsonConvert.DeserializeObject<Login.ReceiveInfo>(JsonConvert.SerializeObject(Seed.SETTINGS));
            info.USERID = agent.USERID;
            info.LOGID = session.LOGID;
            info.LOGERROR = 0;
            info.Token = TokenOf(agent);
            info.CONFIRM_CODE = code;
            info.CAN_OUT_TASK = agent.CAN_OUT_TASK;
            info.CAN_DEVELOPE = agent.CAN_DEVELOPE;
            info.USER = agent.USER;
            Out.WriteLine($"Вход: {agent.LOGIN}, сессия {session.LOGID}");
            return info;
        }

        string SendCode(Agent agent)
        {
            var code = random.Next(1000, 10000).ToString();
            Out.WriteLine($"СМС на {agent.USER.MOBILE} для {agent.LOGIN}: код подтверждения {code}");
            return code;
        }

        public Session GetSession(int? logId)
        {
            var session = Sessions.FirstOrDefault(s => s.LOGID == logId);
            if (session == null || session.Ended)
            {
                throw new Exception("Сессия не найдена или завершена, войдите заново");
            }
            return session;
        }

        public void Logoff(Session session)
        {
            session.Ended = true;
            Out.WriteLine($"Выход: {session.Agent.LOGIN}, сессия {session.LOGID}");
        }

        #endregion

        #region applications

        public DocInfo GetDoc(int? id)
        {
            return Docs.FirstOrDefault(d => d.ID == id) ?? throw new Exception($"Заявка {id} не найдена");
        }

        public IEnumerable<DocInfo> LastDocs(Agent agent, int count)
        {
            return Docs.Where(d => d.AGENTID == agent.USER.CLNID.ToString()).OrderByDescending(d => d.ID).Take(count);
        }

        /// <summary>
        /// Every given filter must hold: id, sign date range, name parts (from the start, any case),
        /// policy number, ENP, birth date. An empty filter is no filter.
        /// </summary>
        public IEnumerable<DocInfo> FindDocs(string id, DateTime? signFrom, DateTime? signTill, string fam, string im, string ot, string npolis, string enp, DateTime? dr, int count)
        {
            return Docs.Where(d =>
                (string.IsNullOrEmpty(id) || d.ID.ToString() == id)
                && (signFrom == null || d.SIGNDATE.Date >= signFrom)
                && (signTill == null || d.SIGNDATE.Date <= signTill)
                && Starts(d.FAM, fam) && Starts(d.IM, im) && Starts(d.OT, ot)
                && (string.IsNullOrEmpty(npolis) || d.NPOLIS == npolis)
                && (string.IsNullOrEmpty(enp) || d.ENP == enp)
                && (dr == null || d.DR.Date == dr)).Take(count);
        }

        static bool Starts(string value, string filter)
        {
            return string.IsNullOrEmpty(filter) || (value ?? "").StartsWith(filter, StringComparison.OrdinalIgnoreCase);
        }

        public void GivePolicy(int? docId)
        {
            var doc = GetDoc(docId);
            if (doc.STATE == StateIssued)
            {
                throw new Exception($"Полис по заявке {doc.ID} уже выдан");
            }
            doc.STATE = StateIssued;
            doc.STATE_NAME = "Полис выдан";
            Out.WriteLine($"Выдан полис по заявке {doc.ID}");
        }

        #endregion

        #region tasks

        public TaskRec GetTask(int? id, Agent agent)
        {
            var task = Tasks.FirstOrDefault(t => t.ID == id && t.AGENTID == agent.USER.CLNID);
            return task ?? throw new Exception($"Задание {id} не найдено");
        }

        public Scenario ScenarioOf(DocInfo doc)
        {
            return Seed.SCENARIOS.FirstOrDefault(s => s.PRODUCT_ID == doc.PRODUCT_ID) ?? Seed.SCENARIOS[0];
        }

        /// <summary>
        /// The agent's open incoming tasks above lastId that the back office gave him.
        /// </summary>
        public IEnumerable<TaskRec> IncomingTasks(int? agentId, int lastId)
        {
            return Tasks.Where(t => t.DIRECTION == TaskDirection.In && t.AGENTID == agentId && t.ID > lastId && !t.BY_AGENT && !t.Finished);
        }

        public TaskRec AddTask(TaskDirection direction, int agentId, int? docId, bool byAgent, string note)
        {
            var task = new TaskRec { ID = ++lastTaskId, DIRECTION = direction, STATE = DocTaskState.New, AGENTID = agentId, DOCID = docId, BY_AGENT = byAgent, NOTE = note, CREATE_DATE = DateTime.Now };
            Tasks.Add(task);
            return task;
        }

        public int CreateTask(int? docId, Agent agent)
        {
            var doc = GetDoc(docId);
            var task = Tasks.FirstOrDefault(t => t.DOCID == doc.ID && t.AGENTID == agent.USER.CLNID && !t.Finished)
                ?? AddTask(TaskDirection.In, agent.USER.CLNID.Value, doc.ID, true, null);
            Out.WriteLine($"Задание {task.ID} по заявке {doc.ID}");
            return task.ID;
        }

        public int CreateOutTask(Agent agent, string note, PlcParams plc, DateTime? date)
        {
            var task = AddTask(TaskDirection.Out, agent.USER.CLNID.Value, null, true, note);
            task.PARAMS = plc;
            task.CREATE_DATE = date ?? task.CREATE_DATE;
            SetState(task, DocTaskState.New);
            Out.WriteLine($"Новое исходящее задание {task.ID} от {agent.LOGIN}: {note}");
            return task.ID;
        }

        /// <summary>
        /// Moves a task to a state and writes the state log entry that GetAgentUpdates delivers.
        /// </summary>
        public void SetState(TaskRec task, DocTaskState state, string operatorName = null, string operatorPhone = null)
        {
            task.STATE = state;
            task.OPERATOR_NAME = operatorName ?? task.OPERATOR_NAME;
            task.OPERATOR_PHONE = operatorPhone ?? task.OPERATOR_PHONE;
            task.Finished = state == DocTaskState.Done || state == DocTaskState.Canceled;
            StateLog.Add(new AgentUpdates.TaskStateLog { ID = ++lastStateLogId, TASK_ID = task.ID, STATE = state, OPERATOR_NAME = task.OPERATOR_NAME, OPERATOR_PHONE = task.OPERATOR_PHONE });
        }

        /// <summary>
        /// The photos are in: an incoming task is done (a signature received makes its application
        /// signed), an outgoing one goes into the operators' queue.
        /// </summary>
        public void FinishTask(TaskRec task, TaskDirection direction)
        {
            if (task.DIRECTION != direction || task.Finished || (direction == TaskDirection.Out && task.STATE != DocTaskState.New))
            {
                throw new Exception($"Задание {task.ID} в состоянии {task.STATE} нельзя завершить");
            }
            if (direction == TaskDirection.In)
            {
                var doc = GetDoc(task.DOCID);
                if (doc.STATE == StateNew && Blobs.Any(b => b.AGREEID == doc.ID && b.Info.PATH == "Sign"))
                {
                    doc.STATE = StateSigned;
                    doc.STATE_NAME = "Подписана";
                    doc.SIGNDATE = DateTime.Now;
                }
                SetState(task, DocTaskState.Done);
            }
            else
            {
                SetState(task, DocTaskState.InQueue);
            }
            Out.WriteLine($"Задание {task.ID}: {task.STATE}");
        }

        public void CheckOutTask(TaskRec task, int count)
        {
            int received = Blobs.Count(b => b.TASKID == task.ID);
            if (received != count)
            {
                throw new Exception($"По заданию {task.ID} получено фото: {received}, а отправлено: {count}");
            }
        }

        public void CloseOutTask(TaskRec task)
        {
            if (task.DIRECTION != TaskDirection.Out || task.STATE != DocTaskState.Processed)
            {
                throw new Exception($"Задание {task.ID} ещё не обработано");
            }
            SetState(task, DocTaskState.Done);
            Out.WriteLine($"Задание {task.ID} закрыто агентом");
        }

        public void CancelTask(TaskRec task, string reason)
        {
            if (task.Finished)
            {
                throw new Exception($"Задание {task.ID} уже завершено");
            }
            SetState(task, DocTaskState.Canceled);
            Out.WriteLine($"Отказ от задания {task.ID}" + (string.IsNullOrEmpty(reason) ? "" : ": " + reason));
        }

        /// <summary>
        /// The operator's move of an outgoing task (from the console).
        /// </summary>
        public void OperatorSetState(int id, DocTaskState state, string operatorName, string operatorPhone)
        {
            var task = Tasks.FirstOrDefault(t => t.ID == id && t.DIRECTION == TaskDirection.Out) ?? throw new Exception($"Исходящее задание {id} не найдено");
            if (task.Finished || state < DocTaskState.InQueue)
            {
                throw new Exception($"Задание {id} в состоянии {task.STATE} нельзя перевести в {state}");
            }
            SetState(task, state, operatorName, operatorPhone);
        }

        #endregion

        #region messages, photos, passports

        public ChatMessage AddMessage(TaskRec task, ChatMessageDirection direction, ChatMessageContentType type, string text, byte[] bytes, string filename, string sender)
        {
            if (task.DIRECTION != TaskDirection.Out || task.Finished)
            {
                throw new Exception($"Чат по заданию {task.ID} закрыт");
            }
            var msg = new ChatMessage
            {
                ID = ++lastMsgId, TASK_ID = task.ID, CREATE_DATE = DateTime.Now, Direction = direction, ContentType = type,
                Text = text, Bytes = bytes, Filename = filename, SENDER_NAME = sender
            };
            Messages.Add(msg);
            return msg;
        }

        public void AddBlob(BlobRec blob)
        {
            blob.Info.ID = ++lastBlobId;
            Blobs.Add(blob);
        }

        /// <summary>
        /// A passport picture: stored; a picture becomes a new application with an incoming task for
        /// the user's agent. Returns the task id, or 0 when the body is not a picture.
        /// </summary>
        public int AddPassport(Agent agent, byte[] bytes)
        {
            var rec = new PassportRec { ID = ++lastPassportId, USERID = agent.USERID, Bytes = bytes, Date = DateTime.Now };
            Passports.Add(rec);
            bool picture = bytes.Length > 3 && ((bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF) || (bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G'));
            if (!picture)
            {
                Out.WriteLine($"Паспорт {rec.ID} от {agent.LOGIN}: не картинка");
                return 0;
            }
            var doc = new DocInfo
            {
                ID = ++lastDocId, SIGNDATE = DateTime.Now, PRODUCT_ID = Seed.SCENARIOS[0].PRODUCT_ID, PRODUCT_NAME = Seed.SCENARIOS[0].PRODUCT_NAME,
                STATE = StateNew, STATE_NAME = "Паспорт распознаётся", INFO1 = $"Скан паспорта {rec.ID}", CAN_TASK = 1,
                AGENTID = agent.USER.CLNID.ToString(), AGENT_NAME = agent.USER.CLN.DEFAULTNAME
            };
            Docs.Add(doc);
            rec.TASKID = AddTask(TaskDirection.In, agent.USER.CLNID.Value, doc.ID, false, "Скан паспорта").ID;
            Out.WriteLine($"Паспорт {rec.ID} от {agent.LOGIN}: заявка {doc.ID}, задание {rec.TASKID}");
            return rec.TASKID.Value;
        }

        #endregion
    }
}
