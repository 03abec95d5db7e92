/*
 * Tests the rules beneath the jobs, after a login in each test's constructor: portrait-only client
 * photos, and photos only once an outgoing task's parameters are chosen. It also covers read-only
 * sent tasks, tasks and photos kept across a restart, agent updates applied once each in id order,
 * large replies read whole, and the back office's error text shown. Most tests act through the
 * screen; the updates test instead calls Process on a built update and reads the task from the
 * service resolved from FreshIOC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreshMvvm;
using LorbeRo.Models.ChatModels;
using LorbeRo.Models.TaskModels;
using TaltaRex;
using TaltaRex.Models.TaskModels;
using Xunit;

namespace LorbeRo.Tests
{
    /// <summary>The rules the jobs rest on: a task's state and photo rules, the cache across a restart, the agent updates, the protocol.</summary>
    public class RuleTests : IDisposable
    {
        readonly Harness h = new Harness();

        public RuleTests() => h.LogIn();

        public void Dispose() => h.Dispose();

        [Fact]
        public void ClientPhotoMustBePortrait()
        {
            h.OpenTask();
            h.On("Фото клиента", "tap", "Picture file");
            // A 400 × 300 picture is wider than tall, so it is refused as not portrait.
            h.Do(h.Picture(400, 300), "Фото должно быть в портретном режиме !");
        }

        [Fact]
        public void OutgoingTaskTakesPhotosOnceItsParametersAreChosen()
        {
            h.On("(FloatingActionButtonView)", "tap", "Тип бланка");
            h.Do("tab 2", "[Фото]");
            // No blank type has been picked, so the photo is refused.
            h.On("Фото клиента", "tap", "Не заполнены параметры заявки !");
        }

        [Fact]
        public void SentTaskIsReadOnly()
        {
            h.NewSentOutTask();
            h.OpenRow("Задание №", "Тип бланка");
            h.Do("tab 2", "[Фото]");
            var shown = h.On("Фото клиента", "tap", "[open] ");
            // A sent task's photo opens only to be viewed, with no option to replace it.
            Assert.DoesNotContain("Заменить фото", shown);
        }

        [Fact]
        public void TasksAndPhotosSurviveARestart()
        {
            h.OpenTask();
            h.TakeClientPhoto();
            h.Do("back", "Исходящие");
            h.Do("tab 2", "Создайте новое задание");
            h.NewSentOutTask();
            h.Quit();
            // The restart goes straight to the list, which still holds the sent task as InQueue.
            h.Start("InQueue");
            h.OpenRow("Задание №", "Тип бланка");
            h.Do("tab 2", "[Фото]");
            h.Shows(@"Фото клиента \(tap\)\n *\d+\. \(image\)");
            h.Do("back", "InQueue");
            h.OpenTask();
            // The incoming task's photo was kept as well.
            h.Shows(@"Фото клиента \(tap\)\n *\d+\. \(image\)");
        }

        [Fact]
        public void AgentUpdatesApplyEachEntryOnceInOrder()
        {
            var id = h.NewSentOutTask();
            // The task object is read again after Process to check its state and message count.
            var task = FreshIOC.Container.Resolve<IAisService>().JustGetTaskListOut().Single(t => t.ID == id);
            var message = new ChatMessage { ID = 100, TASK_ID = id, Text = "Пришлите паспорт", Direction = ChatMessageDirection.Incoming, ContentType = ChatMessageContentType.Text };
            // State entries arrive as 12, then 11. Applying them by id, 11 InProcessing by Пётр
            // and then 12 Processed by Ольга, ends in Processed. Entries for the unknown task 999
            // leave the list unchanged, and the message given twice counts once.
            new AgentUpdates
            {
                STATES = new List<AgentUpdates.TaskStateLog>
                {
                    new AgentUpdates.TaskStateLog { ID = 12, TASK_ID = id, STATE = DocTaskState.Processed, OPERATOR_NAME = "Ольга" },
                    new AgentUpdates.TaskStateLog { ID = 11, TASK_ID = id, STATE = DocTaskState.InProcessing, OPERATOR_NAME = "Пётр" },
                    new AgentUpdates.TaskStateLog { ID = 13, TASK_ID = 999, STATE = DocTaskState.Refused }
                },
                MESSAGES = new List<ChatMessage> { message, message, new ChatMessage { ID = 101, TASK_ID = 999, Text = "Чужое" } }
            }.Process();
            h.Shows(@"Processed \| Ольга \| 1\n");
            // Id 11 was already applied, so this Refused entry must change nothing.
            new AgentUpdates { STATES = new List<AgentUpdates.TaskStateLog> { new AgentUpdates.TaskStateLog { ID = 11, TASK_ID = id, STATE = DocTaskState.Refused } } }.Process();
            h.Idle();
            // After both updates the task is still Processed and holds one message.
            Assert.Equal((DocTaskState.Processed, 1), (task.State, task.Messages.Count));
        }

        [Fact]
        public void LargeRepliesArriveWhole()
        {
            // A fixed seed makes the large content the same on every run.
            var random = new Random(1);
            lock (h.Office.State)
                for (var i = 0; i < 10; i++)
                    h.Office.State.Docs.Add(new DocInfo
                    {
                        ID = 100 + i, FAM = "ТЕСТОВА", IM = "ЯНА", OT = "№" + i, SIGNDATE = DateTime.Today, DR = new DateTime(1990, 1, 1), STATE_NAME = "Новая",
                        INFO1 = new string(Enumerable.Range(0, 20000).Select(_ => (char)('а' + random.Next(32))).ToArray())
                    });
            h.Do("tab 1", "СМИРНОВ");
            h.On("<Поиск>", "tap", "ИСКАТЬ !");
            h.On("фамилия", "type", "тестова]", "тестова");
            h.On("<ИСКАТЬ !>", "tap", "Найдено 10 заявок");
            // The last doc shown proves the reply was read to its end.
            Assert.Contains("ТЕСТОВА ЯНА №9", h.Screen);
        }

        [Fact]
        public void ErrorRepliesShowTheBackOfficesMessage()
        {
            h.Do("menu", "Выдача полиса");
            h.OpenRow("Выдача полиса", "<Последние>");
            h.On("<Последние>", "tap", "МИХАЙЛОВА");
            h.OpenRow("МИХАЙЛОВА", "<Выдать полис>");
            h.On("<Выдать полис>", "tap", "Выдать полис ?");
            // The back office already holds application 6 as issued, and its error text is shown
            // as it is.
            h.Do("Да", "Полис по заявке 6 уже выдан");
        }
    }
}
