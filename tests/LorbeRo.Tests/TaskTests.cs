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
            h.Start();
            h.Login();
        }

        public void Dispose() => h.Dispose();

        /// <summary>Opens the incoming task of the first application (СМИРНОВ).</summary>
        void OpenTask()
        {
            h.Do("tab 1", "СМИРНОВ");
            h.OpenRow("СМИРНОВ", "=== Задание ===");
        }

        void TakeClientPhoto()
        {
            h.On("Фото клиента", "tap", "Picture file");
            h.Do(h.Picture(), "(image)");
        }

        void Sign()
        {
            h.On("Подпись клиента", "tap", "signature pad");
            h.On("signature pad", "draw", "1 strokes", "10,10 50,80 120,20 200,90");
            h.Do("back");
            h.Shows(@"Подпись клиента \(tap\)\n *\d+\. \(image\)");
        }

        [Fact]
        public void IncomingListGetsNewTasksOnRefresh()
        {
            h.Do("tab 1", "СМИРНОВ");
            Assert.Contains("КУЗНЕЦОВА", h.Screen);
            lock (h.Office.State)
                h.Office.State.AddTask(TaskDirection.In, 1001, 8, false, "Новое задание");
            h.On("list", "refresh", "ФЕДОРОВА");
            Assert.Equal(1, h.Row("ФЕДОРОВА"));
        }

        [Fact]
        public void TakesTheClientPhoto()
        {
            OpenTask();
            TakeClientPhoto();
            Assert.DoesNotContain("[ нет ]", h.Screen.Split("Подпись клиента")[0]);
        }

        [Fact]
        public void SignsAndViewsTheSignature()
        {
            OpenTask();
            Sign();
            h.Do($"tap {h.N("Подпись клиента") + 1}", "Открыть");
            var open = h.Do("Открыть", "[open] ");
            var file = open.Split("[open] ")[1].Split(" (image/*)")[0];
            using var picture = SkiaSharp.SKBitmap.Decode(file);
            Assert.True(picture.Width > 0);
        }

        [Fact]
        public void SavesTheTaskToTheStorage()
        {
            OpenTask();
            TakeClientPhoto();
            Sign();
            h.On("<Сохранить>", "tap", "Сохранить задание на диск ?");
            h.Do("Да", "Сохранено в: ");
            var dir = Path.Combine(h.Data, "sdcard", "SeldevanAgent", "1");
            Assert.True(File.Exists(Path.Combine(dir, "1_cln.jpg")) && File.Exists(Path.Combine(dir, "1_sign.jpg")));
        }

        [Fact]
        public void SendsTheTask()
        {
            OpenTask();
            h.On("<Отправить>", "tap", "Нечего отправлять ! Нету ни подписи, ни фото.");
            h.Do("ОК");
            TakeClientPhoto();
            Sign();
            h.On("<Отправить>", "tap", "Отправить задание ?");
            h.Do("Да", "Отправлено !");
            h.See("=== Задания");
            Assert.DoesNotContain("СМИРНОВ", h.Screen);
            lock (h.Office.State)
            {
                Assert.Equal(new[] { "Sign", "Cln" }, h.Office.State.Blobs.Where(b => b.AGREEID == 1).Select(b => b.Info.PATH));
                Assert.Equal(DocTaskState.Done, h.Office.State.Tasks.Single(t => t.ID == 1).STATE);
            }
        }
    }
}
