/*
 * Drives the phone through login against the harness's back office. The confirmation code is read
 * from the text the harness has seen and typed in, and a restart logs in again from the saved
 * token. Once the back office's stored password hash changes, the password is asked for again.
 * When the back office is stopped, the cached task lists serve offline. Each test owns one
 * Harness, which xUnit disposes after it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LorbeRo.Tests
{
    /// <summary>Jobs 1 and 2: logging in and working offline; the login's messages.</summary>
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so no phone or back office is shared between
        /// tests.
        /// </summary>
        readonly Harness h = new Harness();

        public void Dispose() => h.Dispose();

        [Fact]
        public void LogsInWithTheConfirmationCodeThenFromTheSavedToken()
        {
            h.Start();
            h.Login("agent2", "pass2", "Код подтверждения");
            // The code is the run of digits that follows "код подтверждения " in the seen text.
            var code = Regex.Match(h.Seen("код подтверждения "), @"код подтверждения (\d+)").Groups[1].Value;
            h.Do(code, "Среднее время ожидания");
            h.Quit();
            h.Start("Среднее время ожидания");
            // The restart logged in from the saved token without asking for the password, and the
            // back office records it as a second session.
            Assert.Contains("Вход: agent2, сессия 2", h.OfficeLog.ToString());
            // Once the back office refuses the saved token, the password is asked for and used.
            h.Quit();
            lock (h.Office.State)
                h.Office.State.Users.Single(u => u.LOGIN == "agent2").PASS = AisServer.State.B64Md5("pass9");
            h.Start("Сохранённый вход недействителен");
            h.Do("ОК");
            h.On("Пароль", "type", "*]", "pass9");
            h.On("<Войти>", "tap", "Код подтверждения");
        }

        [Fact]
        public void LoginMessages()
        {
            h.Start();
            // The first tap asks for the camera and location permissions before checking the empty
            // user name.
            h.On("<Войти>", "tap", "Camera?");
            h.Do("Да", "Location?");
            h.Do("Да", "Введите имя пользователя");
            h.Do("ОК");
            h.On("Имя пользователя", "type", "agent2]", "agent2");
            h.On("<Войти>", "tap", "Введите пароль");
            h.Do("ОК");
            // The password field echoes asterisks, not the typed text.
            h.On("Пароль", "type", "*]", "wrong");
            h.On("<Войти>", "tap", "Ошибка авторизации:\nНеверное имя пользователя или пароль");
            // "pass2" is as long as "wrong": typing it prints nothing, so the page is awaited before.
            h.Do("ОК", "=== LoginPage ===");
            h.On("Пароль", "type", null, "pass2");
            h.On("<Войти>", "tap", "Код подтверждения");
            // An empty code and then the code "0" each give their own message; after the wrong
            // code the login page is still shown.
            h.Do("", "Вы не ввели код подтверждения !");
            h.Do("ОК");
            h.On("<Войти>", "tap", "Код подтверждения");
            h.Do("0", "Неверный код подтверждения");
            Assert.Contains("=== LoginPage ===", h.Screen);
        }

        [Fact]
        public void WorksOfflineWithTheCachedTasks()
        {
            h.Start();
            h.Login();
            h.Do("tab 1", "СМИРНОВ");
            h.Quit();
            // With the back office stopped, the next start's login fails; only the offline button
            // leads on, and it lists the tasks tab 1 loaded before.
            h.Office.Stop();
            h.Start("Ошибка авторизации");
            h.Do("ОК");
            h.On("<Оффлайн режим>", "tap", "СМИРНОВ");
            Assert.Contains("КУЗНЕЦОВА", h.Screen);
        }
    }
}
