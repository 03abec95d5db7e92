// The back office's stand-in: the operators' console (tasks, states, messages, statistics) on standard input.
using System;
using System.IO;
using System.Linq;
using LorbeRo.Models.ChatModels;
using TaltaRex.Models.TaskModels;

namespace AisServer
{
    public class OperatorConsole
    {
        public const string Help =
            "tasks                               - список заданий\n" +
            "state <id> <состояние> [<оператор>; <телефон>] - перевести исходящее задание (InQueue, InProcessing, Processed, Refused, InProcessingDoc)\n" +
            "msg <id> <текст>                    - сообщение оператора по заданию\n" +
            "stat [<всего> <готовы> <свободны> <м:сс>] - показать или задать статистику операторов\n" +
            "quit                                - остановить бэк-офис";

        readonly BackOffice office;

        public OperatorConsole(BackOffice office)
        {
            this.office = office;
        }

        /// <summary>
        /// Reads commands until "quit" (true) or the end of the input (false).
        /// </summary>
        public bool Run(TextReader input)
        {
            office.Out.WriteLine(Help);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit") return true;
                Execute(line);
            }
            return false;
        }

        public void Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            var state = office.State;
            var o = office.Out;
            try
            {
                lock (state)
                {
                    switch (words[0])
                    {
                        case "tasks":
                            foreach (var t in state.Tasks)
                            {
                                var doc = t.DOCID == null ? null : state.GetDoc(t.DOCID);
                                o.WriteLine($"{t.ID} {t.DIRECTION} {t.STATE} агент {t.AGENTID} " + (doc != null ? $"заявка {doc.ID} {doc.FAM} {doc.IM} {doc.OT}" : t.NOTE)
                                    + $" фото {state.Blobs.Count(b => b.TASKID == t.ID || (b.AGREEID != null && b.AGREEID == t.DOCID))}"
                                    + (t.OPERATOR_NAME != null ? $" оператор {t.OPERATOR_NAME} {t.OPERATOR_PHONE}" : ""));
                            }
                            break;
                        case "state":
                            var rest = words.Length > 2 ? words[2].Split(' ', 2) : new string[0];
                            if (rest.Length == 0 || !Enum.TryParse<DocTaskState>(rest[0], true, out var newState) || !Enum.IsDefined(newState) || !int.TryParse(words[1], out var id))
                            {
                                throw new Exception("state <id> <состояние> [<оператор>; <телефон>]");
                            }
                            var op = rest.Length > 1 ? rest[1].Split(';') : new string[0];
                            state.OperatorSetState(id, newState, op.Length > 0 ? op[0].Trim() : null, op.Length > 1 ? op[1].Trim() : null);
                            o.WriteLine($"Задание {id}: {newState}");
                            break;
                        case "msg":
                            if (words.Length < 3 || !int.TryParse(words[1], out var taskId))
                            {
                                throw new Exception("msg <id> <текст>");
                            }
                            var task = state.Tasks.FirstOrDefault(t => t.ID == taskId) ?? throw new Exception($"Задание {taskId} не найдено");
                            var msg = state.AddMessage(task, ChatMessageDirection.Incoming, ChatMessageContentType.Text, words[2], null, null, task.OPERATOR_NAME ?? "Оператор");
                            o.WriteLine($"Сообщение {msg.ID} по заданию {taskId}");
                            break;
                        case "stat":
                            var s = state.Stat;
                            if (words.Length > 1)
                            {
                                var v = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                if (v.Length != 5 || !v[4].Contains(':'))
                                {
                                    throw new Exception("stat <всего> <готовы> <свободны> <м:сс>");
                                }
                                s.TotalCount = int.Parse(v[1]);
                                s.ReadyCount = int.Parse(v[2]);
                                s.FreeCount = int.Parse(v[3]);
                                s.AvgWaitTime = v[4];
                            }
                            o.WriteLine($"Операторов всего {s.TotalCount}, готовы {s.ReadyCount}, свободны {s.FreeCount}, среднее ожидание {s.AvgWaitTime}");
                            break;
                        default:
                            o.WriteLine(Help);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                o.WriteLine("Ошибка: " + e.Message);
            }
        }
    }
}
