// Steps that several tests take on the phone before the part they test.
using System.Linq;
using Xunit;

namespace LorbeRo.Tests
{
    public static class Steps
    {
        /// <summary>Starts the phone and logs in; the phone asks the back office for updates every given number of seconds.</summary>
        public static void LogIn(this Harness h, int updatesInterval = 3600)
        {
            lock (h.Office.State)
                h.Office.State.Seed.SETTINGS.UPDATES_INTERVAL = updatesInterval;
            h.Start();
            h.Login();
        }

        /// <summary>Opens the incoming task of the first application (СМИРНОВ).</summary>
        public static void OpenTask(this Harness h)
        {
            h.Do("tab 1", "СМИРНОВ");
            h.OpenRow("СМИРНОВ", "=== Задание ===");
        }

        public static void TakeClientPhoto(this Harness h)
        {
            h.On("Фото клиента", "tap", "Picture file");
            h.Do(h.Picture(), "(image)");
        }

        /// <summary>Signs the task shown and goes back to it; returns the signing page's model.</summary>
        public static LorbeRo.PageModels.SignPageModel Sign(this Harness h)
        {
            h.On("Подпись клиента", "tap", "signature pad");
            var sign = (LorbeRo.PageModels.SignPageModel)Stubs.TopPage.Current.BindingContext;
            h.On("signature pad", "draw", "1 strokes", "10,10 50,80 120,20 200,90");
            h.Do("back");
            h.Shows(@"Подпись клиента \(tap\)\n *\d+\. \(image\)");
            return sign;
        }

        static readonly string[] BlankTypes = { "Электронный полис", "Временное свидетельство", "Бумажный полис" };

        /// <summary>A new outgoing task for a blank type (1 to 3; a paper policy by default), with a note.</summary>
        public static void NewOutTask(this Harness h, int blankType = 3)
        {
            h.On("(FloatingActionButtonView)", "tap", "Тип бланка");
            h.On("1 Электронный полис", "pick", BlankTypes[blankType - 1] + "  (", blankType.ToString());
            h.On("примечание", "type", "Нужна помощь]", "Нужна помощь");
        }

        /// <summary>Sends the outgoing task shown; returns its id at the back office.</summary>
        public static int SendOutTask(this Harness h)
        {
            h.On("<Отправить>", "tap", "Отправить задание ?");
            h.Do("Да", "Отправлено !");
            h.See("InQueue");
            lock (h.Office.State)
                return h.Office.State.Tasks.Last().ID;
        }

        /// <summary>A new outgoing task with the client's photo, sent.</summary>
        public static int NewSentOutTask(this Harness h)
        {
            h.NewOutTask();
            h.Do("tab 2", "[Фото]");
            h.TakeClientPhoto();
            return h.SendOutTask();
        }
    }
}
