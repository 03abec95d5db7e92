using System;
using System.IO;
using System.Linq;
using TaltaRex.Models.TaskModels;
using Xunit;

namespace LorbeRo.Tests
{
    /// <summary>Jobs 3 and 8 to 12: the incoming tasks, their client photo and signature, saving and sending them.</summary>
    public class TaskTests : IDisposable
    {
        readonly Harness h = new Harness();

        public TaskTests()
        {
            h.LogIn();
        }

        public void Dispose() => h.Dispose();

        [Fact]
        public void IncomingListGetsNewTasksOnRefresh()
        {
            h.Do("tab 1", "СМИРНОВ");
            Assert.Contains("КУЗНЕЦОВА", h.Screen);
            // The menu's badge counts the incoming tasks.
            h.Do("menu", "| Задания | 3");
            h.Do("menu", "КУЗНЕЦОВА");
            lock (h.Office.State)
                h.Office.State.AddTask(TaskDirection.In, 1001, 8, false, "Новое задание");
            h.On("list", "refresh", "ФЕДОРОВА");
            // The new task must be listed first.
            Assert.Equal(1, h.Row("ФЕДОРОВА"));
            h.Do("menu", "| Задания | 4");
        }

        [Fact]
        public void TakesTheClientPhoto()
        {
            h.OpenTask();
            h.TakeClientPhoto();
            // Only the part before the signature is checked, because the unsigned signature still
            // shows "[ нет ]".
            Assert.DoesNotContain("[ нет ]", h.Screen.Split("Подпись клиента")[0]);
        }

        [Fact]
        public void SignsAndViewsTheSignature()
        {
            h.OpenTask();
            var sign = h.Sign();
            // The pad is no longer polled once its page is gone.
            sign.Points = null;
            // Leaves time for a poll that was due, which would set the points again.
            System.Threading.Thread.Sleep(300);
            h.Idle();
            Assert.Null(sign.Points);
            // The tap goes to the row after the label, which holds the signature's image.
            h.Do($"tap {h.N("Подпись клиента") + 1}", "Открыть");
            var open = h.Do("Открыть", "[open] ");
            // The viewer's line gives the file's path before its MIME type.
            var file = open.Split("[open] ")[1].Split(" (image/*)")[0];
            using var picture = SkiaSharp.SKBitmap.Decode(file);
            Assert.True(picture.Width > 0);
        }

        [Fact]
        public void SavesTheTaskToTheStorage()
        {
            h.OpenTask();
            h.TakeClientPhoto();
            h.Sign();
            h.On("<Сохранить>", "tap", "Сохранить задание на диск ?");
            h.Do("Да", "Сохранено в: ");
            // Files go to a folder named by the task's id, as id_cln and id_sign.
            var dir = Path.Combine(h.Data, "sdcard", "SeldevanAgent", "1");
            Assert.True(File.Exists(Path.Combine(dir, "1_cln.jpg")) && File.Exists(Path.Combine(dir, "1_sign.jpg")));
        }

        [Fact]
        public void SendsTheTask()
        {
            h.OpenTask();
            // With neither a photo nor a signature, sending is refused.
            h.On("<Отправить>", "tap", "Нечего отправлять ! Нету ни подписи, ни фото.");
            h.Do("ОК");
            h.TakeClientPhoto();
            h.Sign();
            h.On("<Отправить>", "tap", "Отправить задание ?");
            h.Do("Да", "Отправлено !");
            h.See("=== Задания");
            // A sent task leaves the incoming list.
            Assert.DoesNotContain("СМИРНОВ", h.Screen);
            lock (h.Office.State)
            {
                Assert.Equal(new[] { "Sign", "Cln" }, h.Office.State.Blobs.Where(b => b.AGREEID == 1).Select(b => b.Info.PATH));
                // The back office must hold the task as done.
                Assert.Equal(DocTaskState.Done, h.Office.State.Tasks.Single(t => t.ID == 1).STATE);
            }
        }

        /// <summary>A QR code of an application as the back office prints it: the fields, DES-encrypted with the app's key.</summary>
        string Qr(string text)
        {
            using var des = System.Security.Cryptography.DES.Create();
            des.Key = System.Text.Encoding.UTF8.GetBytes("YOUR_DES");
            // The key is also passed as the IV, and zero padding fills the text to a multiple of 8
            // bytes.
            var bytes = des.EncryptCbc(System.Text.Encoding.UTF8.GetBytes(text), des.Key, System.Security.Cryptography.PaddingMode.Zeros);
            return h.Code(ZXing.BarcodeFormat.QR_CODE, Convert.ToBase64String(bytes));
        }

        [Fact]
        public void AddsATaskFromAQrCode()
        {
            h.Do("tab 1", "СМИРНОВ");
            h.On("<Из QR>", "tap", "Picture file with the code");
            // Nine fields separated by ^; QrTests checks each of them.
            var code = Qr("8^06.06.2025^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^08.08.1988^Новая");
            h.Do(code, "=== Задание ===");
            Assert.Contains("ФЕДОРОВА ИРИНА ПАВЛОВНА", h.Screen);
            // Offline the server cannot create the task: sending fails into its error dialog, and the task stays open.
            h.Do("back", "СМИРНОВ");
            h.Do("menu", "Сменить пользователя");
            h.On("<Сменить пользователя>", "tap", "Вы действительно хотите выйти");
            h.Do("Да", "=== LoginPage ===");
            h.On("<Оффлайн режим>", "tap", "Список заданий пуст");
            h.Shows(@" 1\. Список заданий пуст");
            h.On("<Из QR>", "tap", "Picture file with the code");
            h.Do(code, "=== Задание ===");
            h.TakeClientPhoto();
            h.On("<Отправить>", "tap", "Отправить задание ?");
            h.Do("Да", "ОШибка создания таска: ");
            h.Do("ОК");
            // An empty answer leaves the task's page open.
            h.Do("", "ФЕДОРОВА ИРИНА ПАВЛОВНА");
        }

        [Fact]
        public void RefusesQrCodesItCannotRead()
        {
            h.Do("tab 1", "СМИРНОВ");
            h.On("<Из QR>", "tap", "Picture file with the code");
            // Text that is not a cipher fails to decrypt.
            h.Do(h.Code(ZXing.BarcodeFormat.QR_CODE, "не шифр"), "Ошибка расшифровки QR кода");
            h.Do("ОК");
            h.On("<Из QR>", "tap", "Picture file with the code");
            // This decrypts, but it has too few fields.
            h.Do(Qr("8^06.06.2025^5000008912345677"), "Ошибка получения информации из QR кода");
        }

        [Fact]
        public void SearchesApplicationsAndStartsPhotographing()
        {
            h.Do("tab 1", "СМИРНОВ");
            h.On("<Поиск>", "tap", "ИСКАТЬ !");
            h.On("фамилия", "type", "федор]", "федор");
            h.On("<ИСКАТЬ !>", "tap", "Найдено 1 заявок");
            // Opening a search result asks whether to start photographing.
            h.OpenRow("ФЕДОРОВА", "Запустить фотографирование ?");
            h.Do("Да", "=== Задание ===");
            Assert.Contains("ФЕДОРОВА ИРИНА ПАВЛОВНА", h.Screen);
        }

        [Fact]
        public void ShowsTheLastApplications()
        {
            h.Do("tab 1", "СМИРНОВ");
            h.On("<Последние>", "tap", "Найдено 6 заявок");
            Assert.Equal(1, h.Row("ФЕДОРОВА"));
        }

        [Fact]
        public void RefusesATask()
        {
            h.OpenTask();
            h.Do("toolbar 1", "Отказаться от задания");
            h.Do("Отказаться от задания", "Вы действительно хотите отказаться от задания ?");
            h.Do("Да", "Отказ выполнен");
            h.See("=== Задания");
            lock (h.Office.State)
                Assert.Equal(DocTaskState.Canceled, h.Office.State.Tasks.Single(t => t.ID == 1).STATE);
        }

        [Fact]
        public void LogsEventsAndTheErrorOfAFailedSend()
        {
            h.OpenTask();
            h.TakeClientPhoto();
            lock (h.Office.State)
                h.Office.State.CancelTask(h.Office.State.Tasks.Single(t => t.ID == 1), null);
            h.On("<Отправить>", "tap", "Отправить задание ?");
            h.Do("Да", "Ошибка отправки таска: ");
            // Analytics events and crashes are written to appcenter.log in the data folder.
            var log = File.ReadAllText(Path.Combine(h.Data, "appcenter.log"));
            Assert.Contains("Analytics login {UserName=agent1", log);
            // The back office's error must appear in the logged crash.
            Assert.Contains("Задание 1 в состоянии Canceled нельзя завершить", log.Split("Crashes System.Exception: ")[1]);
        }
    }
}
