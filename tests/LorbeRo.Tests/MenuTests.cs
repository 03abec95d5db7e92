/*
 * Covers the side menu after a login in which both task lists have loaded. It tests the agent's
 * signature, a passport scan, the help page and the database export, the agent dialog online and
 * offline, logging out versus exiting, the developer switch, and the crash log across a restart in
 * its own process. The constructor leaves each test with the menu open. Results are checked on
 * screen and in the back office's state, which is locked while it is read because the back office
 * runs alongside the test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace LorbeRo.Tests
{
    /// <summary>Jobs 26 to 33: the menu's pages and commands.</summary>
    public class MenuTests : IDisposable
    {
        readonly Harness h = new Harness();

        /// <summary>
        /// xUnit runs this before each test, so every test starts logged in as agent1 with the menu
        /// shown.
        /// </summary>
        public MenuTests()
        {
            h.Start();
            h.Login();
            // Once both lists have come, so that no request of theirs ends with the session.
            h.Do("tab 1", "СМИРНОВ");
            h.Do("tab 2", ". list:");
            h.Do("menu", "Прикрепить подпись");
        }

        public void Dispose() => h.Dispose();

        [Fact]
        public void AttachesTheAgentsSignature()
        {
            h.OpenRow("Прикрепить подпись", "<Прикрепить>");
            h.On("<Прикрепить>", "tap", "Вы действительно хотите прикрепить подпись ?");
            // Tapping attach before anything is drawn ends in "Нечего отправлять" rather than a
            // send.
            h.Do("ОК", "Нечего отправлять");
            h.Do("ОК");
            // One stroke through three points is drawn, so the second attach has a signature to
            // send.
            h.On("signature pad", "draw", "1 strokes", "10,10 80,90 150,30");
            h.On("<Прикрепить>", "tap", "Вы действительно хотите прикрепить подпись ?");
            h.Do("ОК", "Отправлено !");
            lock (h.Office.State)
                Assert.Equal(1001, h.Office.State.Blobs.Single(b => b.Info.PATH == "Akt_Sign").CLNID);
            Assert.True(h.ConnectionsClosed());
        }

        [Fact]
        public void SendsAPassportScan()
        {
            h.OpenRow("Сканировать паспорт", "<Сканировать>");
            h.On("<Сканировать>", "tap", "Picture file");
            // The harness's picture file answers the phone's file prompt.
            h.Do(h.Picture(), "<Отправить>");
            h.On("<Отправить>", "tap", "Отправить фото документа ?");
            h.Do("ОК", "Отправлено !");
            lock (h.Office.State)
                Assert.NotNull(h.Office.State.Passports.Single().TASKID);
        }

        [Fact]
        public void ShowsTheHelpAndExportsTheDatabase()
        {
            // The first "menu" closes the menu the constructor opened, showing the empty outgoing
            // list. The list is moved to tab 1 before the menu is opened again.
            h.Do("menu", "Создайте новое задание");
            h.Do("tab 1", "СМИРНОВ");
            h.Do("menu", "Прикрепить подпись");
            h.On("<Справка>", "tap", "ИНСТРУКЦИЯ");
            // The help page shows the version "1.0.0".
            Assert.Contains("1.0.0", h.Screen);
            h.On("<отправить базу>", "tap", "agentDb.zip");
            // The export is written to Download under the phone's data folder, and it must hold
            // the incoming tasks' table "taskin_1".
            using var zip = ZipFile.OpenRead(Path.Combine(h.Data, "Download", "agentDb.zip"));
            Assert.Contains("taskin_1", zip.Entries.Select(e => e.Name));
        }

        [Fact]
        public void ShowsTheAgent()
        {
            // Online, the agent's full name appears twice in the dialog.
            h.On("<Агент>", "tap", "--- Агент\nИванов Иван Иванович\nИванов Иван Иванович");
            h.Do("ОК");
            // Offline there is no agent: the dialog shows nothing, and the phone goes on.
            h.On("<Сменить пользователя>", "tap", "Вы действительно хотите выйти");
            h.Do("Да", "=== LoginPage ===");
            h.On("<Оффлайн режим>", "tap", "Список заданий пуст");
            h.Do("menu", "Агент");
            h.On("<Агент>", "tap", "--- Агент\n\n");
            h.Do("ОК");
            // Offline the signature's send fails into its error dialog, and logging out shows the login page.
            h.OpenRow("Прикрепить подпись", "<Прикрепить>");
            h.On("signature pad", "draw", "1 strokes", "10,10 80,90 150,30");
            h.On("<Прикрепить>", "tap", "Вы действительно хотите прикрепить подпись ?");
            h.Do("ОК", "Ошибка отправки: ");
            h.Do("ОК");
            h.Do("menu", "Сменить пользователя");
            h.On("<Сменить пользователя>", "tap", "Вы действительно хотите выйти");
            h.Do("Да", "=== LoginPage ===");
            // Empty input leaves the login page where it is.
            h.Do("", "=== LoginPage ===");
        }

        [Fact]
        public void LogsOut()
        {
            // Here "menu" closes the menu, showing the list's floating button.
            h.Do("menu", "(FloatingActionButtonView)");
            h.On("(FloatingActionButtonView)", "tap", "Тип бланка");
            h.Do("back", "Задание №");
            h.Do("menu", "Сменить пользователя");
            // The unsent local task created above triggers a warning with its count of 1;
            // confirming logs out all the same.
            h.On("<Сменить пользователя>", "tap", "Имеется 1 не отправленных исходящих заданий");
            h.Do("Да", "=== LoginPage ===");
            h.Seen("Выход: agent1");
            h.Quit();
            h.Start();
            // After the restart the user name field is empty, so logging out did not keep the
            // login.
            Assert.Contains("[Имя пользователя: ]", h.Screen);
        }

        [Fact]
        public void ExitsKeepingTheCache()
        {
            h.On("<Выход>", "tap", "[loading done]");
            h.Seen("Выход: agent1");
            // Waits up to 100 × 50 ms, that is 5 seconds, for the closed app's activities to go.
            for (var i = 0; i < 100 && Stubs.AndroidHost.Activities.Any(); i++)
                System.Threading.Thread.Sleep(50);
            Assert.Empty(Stubs.AndroidHost.Activities);
            h.On("<Выход>", "tap", "(the app is closed)");
            h.Quit();
            // Exit kept the session and the cache: the restart lands on the list, and tab 1 still
            // shows СМИРНОВ.
            h.Start("Среднее время ожидания");
            h.Do("tab 1", "СМИРНОВ");
        }

        [Fact]
        public void SwitchesTheDeveloperMode()
        {
            h.Do("menu", "(FloatingActionButtonView)");
            // A task with a note is needed, so that the developer mode's NOTE line has something
            // to show.
            h.NewOutTask();
            h.Do("back", "Задание №");
            h.Do("menu", "switch off");
            h.On("switch off", "toggle", "<Тест пинга>");
            h.Do("menu", "NOTE: Нужна помощь");
            h.Do("menu", "switch on");
            h.On("switch on", "toggle", "switch off");
            h.Do("menu", "Задание №");
            // Switched off again, the list no longer shows the note.
            Assert.DoesNotContain("NOTE:", h.Screen);
        }

        [Fact]
        public void WritesTheCrashLog()
        {
            h.Quit();
            // The phone runs as its own process, so the test exception can end it without ending
            // the tests.
            h.Start("Среднее время ожидания", process: true);
            h.Do("menu", "switch off");
            h.On("switch off", "toggle", "<Тест пинга>");
            h.On("<Тест пинга>", "tap", "test exception");
            // Waits up to 30 seconds for the process to exit.
            Assert.True(h.Process.WaitForExit(30000), "the phone did not end");
            var fatal = Path.Combine(h.Data, "files", "Fatal.log");
            Assert.Contains("test exception", File.ReadAllText(fatal));
            // The next start shows the report; the remembered session's login sends it to the back office.
            h.Start("--- Crash Report");
            Assert.Contains("test exception", h.See("1. Clear  2. Close"));
            h.Do("Close");
            h.Seen("Отчёт о сбое от agent1: Time:");
            h.Shows("Среднее время ожидания");
            // Once the report has been sent, Fatal.log is deleted.
            Assert.False(File.Exists(fatal));
        }
    }
}
