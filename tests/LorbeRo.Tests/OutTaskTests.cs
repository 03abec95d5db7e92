/*
 * Exercises outgoing tasks from the phone to the operators: the statistics on the outgoing list,
 * and creating, sending, chatting on, calling about, closing, deleting and refreshing a task. It
 * also covers updates that arrive in the background or by push. h.Operator takes one-line commands
 * (stat, msg, state), and the tests then wait for their effect on screen. Tests that wait for
 * background updates log in through LogIn(1), so updates are asked for every second instead of the
 * default 3600.
 */
using System;
using System.Linq;
using TaltaRex.Models.TaskModels;
using Xunit;

namespace LorbeRo.Tests
{
    /// <summary>Jobs 13 and 15 to 23: outgoing tasks to the operators, their chat and the updates from the back office.</summary>
    public class OutTaskTests : IDisposable
    {
        readonly Harness h = new Harness();

        public void Dispose() => h.Dispose();

        [Fact]
        public void OutgoingListShowsTheOperatorsStatistics()
        {
            h.LogIn();
            // The statistics are numbered rows with a label, then a value, hence the "\d+\."
            // parts. 12, 4, 9 and 3:20 are the back office's starting figures.
            h.Shows(@"Всего операторов\n *\d+\. 12\n *\d+\. Свободно\n *\d+\. 4\n *\d+\. В ожидании\n *\d+\. 9\n *\d+\. Среднее время ожидания\n *\d+\. 3:20");
            h.Operator("stat 20 15 7 1:05");
            // New statistics show only after the list is refreshed; the last field of the stat
            // command, 1:05, is the average wait.
            h.On("list", "refresh", "1:05");
        }

        [Fact]
        public void CreatesAnOutgoingTask()
        {
            h.LogIn();
            // Blank type 2 is "Временное свидетельство", from Steps' BlankTypes.
            h.NewOutTask(2);
            // Four digits raise the 9-digit message, and nine digits clear it.
            h.On("номер ВС", "type", "Номер ВС должен содержать 9 цифр", "1234");
            h.On("номер ВС", "type", "123456789]", "123456789");
            Assert.DoesNotContain("9 цифр", h.Screen);
            h.Do("back", "Задание №");
            // Going back, the list shows the task as saved locally with state New.
            Assert.Contains("| New", h.Screen);
        }

        [Fact]
        public void SendsAnOutgoingTask()
        {
            h.LogIn();
            h.NewOutTask(1);
            // Sending without a client photo first switches to the photo tab.
            h.On("<Отправить>", "tap", "[Фото]");
            h.TakeClientPhoto();
            h.On("<Отправить>", "tap", "Отправить задание ?");
            // For blank type 1, the electronic policy, confirming without the client's signature
            // is stopped here.
            h.Do("Да", "Для Электронного полиса - подпись клиента обязательна");
            h.Do("ОК");
            h.Sign();
            var id = h.SendOutTask();
            lock (h.Office.State)
            {
                var task = h.Office.State.Tasks.Single(t => t.ID == id);
                // State, note and blank type are compared as one tuple, so a failure shows all
                // three.
                Assert.Equal((DocTaskState.InQueue, "Нужна помощь", 1), (task.STATE, task.NOTE, task.PARAMS.BLANKTYPEID));
                // The blobs must be stored in this order: the signature, then the client's photo.
                Assert.Equal(new[] { "Sign", "Cln" }, h.Office.State.Blobs.Where(b => b.TASKID == id).Select(b => b.Info.PATH));
            }
            Assert.True(h.ConnectionsClosed());
        }

        [Fact]
        public void TakesStepPhotos()
        {
            h.LogIn();
            h.NewOutTask();
            // Picking 3 in the category list turns the client into a child, so the photos tab asks
            // for the birth certificate and not the representative's power of attorney.
            h.On("1 Работающий", "pick", "Ребёнок  (", "3");
            h.Do("tab 2", "Свидетельство о рождении");
            Assert.DoesNotContain("Доверенность представителя", h.Screen);
            h.OpenRow("Свидетельство о рождении", "Picture file");
            h.Do(h.Picture(), "Свидетельство о рождении | (image)");
            var id = h.SendOutTask();
            lock (h.Office.State)
                Assert.Single(h.Office.State.Blobs, b => b.TASKID == id);
        }

        [Fact]
        public void ChatsWithTheOperator()
        {
            h.LogIn(1);
            h.NewOutTask();
            h.Do("tab 3", "[Чат]");
            // A chat message cannot be sent before the task itself has been sent.
            h.On("(image md-send)", "tap", "(can't do that");
            h.Do("tab 2", "[Фото]");
            h.TakeClientPhoto();
            var id = h.SendOutTask();
            h.Operator($"msg {id} Пришлите паспорт");
            h.OpenRow("Задание №", "Тип бланка");
            h.Do("tab 3", "[Чат]");
            h.Shows("Пришлите паспорт");
            // Back from a page opened over it, the task's page still scrolls its chat to a new message.
            h.Do("toolbar 1", "Справка");
            h.Do("Справка", "ИНСТРУКЦИЯ");
            h.Do("back", "[Чат]");
            var scrolledTo = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Records each text sent with AddChatMessageByMeMessage. This is how the test sees
            // that the open task page scrolls to the operator's next message.
            Xamarin.Forms.MessagingCenter.Subscribe<LorbeRo.Messages.AddChatMessageByMeMessage>(scrolledTo, "AddChatMessageByMeMessage", m => scrolledTo.Enqueue(m.ChatMessage.Text));
            h.Operator($"msg {id} Ещё фото");
            // Waits up to 10 seconds for "Ещё фото" to go through the message center.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => scrolledTo.Contains("Ещё фото"), 10000));
            h.On("Напишите сообщение", "type", "Отправляю]", "Отправляю");
            h.On("(image md-send)", "tap", "| Отправляю");
            h.On("(image md-add-a-photo)", "tap", "Picture file");
            h.Do(h.Picture(), "| (image)");
            var file = System.IO.Path.Combine(h.Data, "note.txt");
            System.IO.File.WriteAllText(file, "полис");
            h.On("(image md-attach-file)", "tap", "File to pick");
            h.Do(file, "note.txt");
            h.Seen("note.txt");
            lock (h.Office.State)
            {
                // Skipping the operator's two messages leaves the agent's three: the text, the
                // photo and the file.
                var sent = h.Office.State.Messages.Where(m => m.TASK_ID == id).Skip(2).ToList();
                // The photo and the file carry no text; their content is in Bytes.
                Assert.Equal(new[] { "Отправляю", null, null }, sent.Select(m => m.Text));
                Assert.Equal("полис", System.Text.Encoding.UTF8.GetString(sent[2].Bytes));
                Assert.True(sent[1].Bytes.Length > 0);
            }
        }

        [Fact]
        public void CallsTheOperator()
        {
            h.LogIn(1);
            var id = h.NewSentOutTask();
            // The state command gives the new state, then the operator's name and phone number
            // separated by "; ".
            h.Operator($"state {id} InProcessing Ольга; +79001234567");
            h.Shows("InProcessing");
            h.OpenRow("Задание №", "Тип бланка");
            h.Do("toolbar 1", "Позвонить оператору");
            h.Do("Позвонить оператору", "Позвонить оператору на номер +79001234567 ?");
            // The call is shown as "[call]" with the number from the state command.
            h.Do("Да", "[call] +79001234567");
        }

        [Fact]
        public void ClosesAProcessedTask()
        {
            h.LogIn(1);
            var id = h.NewSentOutTask();
            h.Operator($"state {id} Processed Ольга; +79001234567");
            h.Shows("Processed");
            h.OpenRow("Задание №", "Тип бланка");
            h.Do("toolbar 1", "Завершить");
            h.Do("Завершить", "Завершить задание ?");
            h.Do("Да", "Задание завершено");
            // The closed task leaves the phone's list.
            h.See("Список заданий пуст");
            lock (h.Office.State)
                Assert.Equal(DocTaskState.Done, h.Office.State.Tasks.Single(t => t.ID == id).STATE);
        }

        [Fact]
        public void DeletesALocalTask()
        {
            h.LogIn();
            h.NewOutTask();
            h.Do("toolbar 1", "Удалить задание");
            h.Do("Удалить задание", "1. Да");
            h.Do("Да", "Удалено");
            h.See("Список заданий пуст");
            h.Quit();
            // The restart shows the deletion was kept.
            h.Start("Список заданий пуст");
        }

        [Fact]
        public void RefreshesATaskByHand()
        {
            h.LogIn();
            var id = h.NewSentOutTask();
            h.Operator($"state {id} InProcessing Ольга; +79001234567");
            h.OpenRow("Задание №", "Тип бланка");
            // With LogIn's default interval of 3600 seconds, only this refresh by hand brings the
            // new state and operator.
            h.Do("toolbar 1", "Обновить");
            h.Do("Обновить");
            h.Do("back", "InProcessing | Ольга");
        }

        [Fact]
        public void GetsUpdatesInTheBackground()
        {
            h.LogIn(1);
            var id = h.NewSentOutTask();
            h.Operator($"state {id} InProcessing Ольга; +79001234567");
            h.Operator($"msg {id} Пришлите паспорт");
            // The trailing 1 counts the task's messages.
            h.Shows(@"InProcessing \| Ольга \| 1");
            // The operators' statistics set while a task page is open show once the list is back.
            h.OpenRow("Задание №", "Тип бланка");
            h.Operator("stat 20 15 7 1:05");
            // 2.5 seconds is more than two update intervals of one second, so the statistics
            // arrive while the task page is open.
            System.Threading.Thread.Sleep(2500);
            h.Do("back", "Задание №");
            h.Shows(@"Среднее время ожидания\n *\d+\. 1:05");
        }

        [Fact]
        public void ShowsAPushAndOpensItsTask()
        {
            h.LogIn();
            var id = h.NewSentOutTask();
            h.Operator($"msg {id} Пришлите паспорт");
            // The doubled braces are the interpolated string's escape for the JSON payload, which
            // names the task by TASKID.
            h.Do($"push Новое сообщение|Оператор ответил|my={{\"Action\":2,\"TASKID\":{id}}}", "[notification] Новое сообщение: Оператор ответил");
            h.Do("notification", "[Чат]");
            h.Shows("Пришлите паспорт");
        }
    }
}
