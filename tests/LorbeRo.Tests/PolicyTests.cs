/*
 * Issues policies from the phone. The application comes from a PDF417 code in a picture, from the
 * last applications, or from a search, and the back office's docs then show it issued. Codes are
 * drawn from a 16-digit ENP; a wrong check digit, a wrong length, an undecodable code and an
 * unknown contract each end in their own message. The scanner's TryInverted setting decides
 * whether an inverted code is read. The constructor logs in and opens the issue page before each
 * test.
 */
using System;
using System.Linq;
using Xunit;
using ZXing;

namespace LorbeRo.Tests
{
    /// <summary>Job 24 and 25: issuing a policy, its PDF417 scan with the ENP's checks, and the scanner's settings.</summary>
    public class PolicyTests : IDisposable
    {
        readonly Harness h = new Harness();

        public PolicyTests()
        {
            h.Start();
            h.Login();
            h.Do("menu", "Выдача полиса");
            h.OpenRow("Выдача полиса", "<Из QR>");
        }

        public void Dispose() => h.Dispose();

        /// <summary>A policy's PDF417 code: characters 2 to 8 carry the ENP's number, a byte each.</summary>
        string Pdf417(long enp, bool inverted = false)
        {
            // GetBytes uses the machine's byte order, little-endian on the usual platforms; the
            // low 7 bytes are kept and reversed, most significant first. For 1234567 = 0x12D687
            // that gives 00 00 00 00 12 D6 87.
            var bytes = BitConverter.GetBytes(enp).Take(7).Reverse();
            // Each byte becomes one character between "PL" and "SMIRNOV".
            return h.Code(BarcodeFormat.PDF_417, "PL" + new string(bytes.Select(b => (char)b).ToArray()) + "SMIRNOV", inverted);
        }

        string Scan(string code, string expect)
        {
            h.On("<Из QR>", "tap", "Picture file with the code");
            return h.Do(code, expect);
        }

        /// <summary>The application comes from the policy's code, from the last applications or from a search.</summary>
        [Fact]
        public void IssuesPolicies()
        {
            Scan(Pdf417(7700001234567895), "СМИРНОВ АЛЕКСЕЙ ПЕТРОВИЧ");
            Issue();
            // The last applications number 6.
            h.On("<Последние>", "tap", "Найдено 6 заявок");
            h.OpenRow("ФЕДОРОВА", "ФЕДОРОВА ИРИНА ПАВЛОВНА");
            Issue();
            h.On("<Поиск>", "tap", "ИСКАТЬ !");
            h.On("[ЕНП:", "type", "7700002234567810]", "7700002234567810");
            h.On("<ИСКАТЬ !>", "tap", "Найдено 1 заявок");
            h.OpenRow("КУЗНЕЦОВА", "КУЗНЕЦОВА ОЛЬГА ВИКТОРОВНА");
            Issue();
            lock (h.Office.State)
                Assert.Equal(new[] { 1, 2, 8 }, h.Office.State.Docs.Where(d => d.STATE == "3" && d.ID != 6).Select(d => d.ID.Value).OrderBy(i => i));
        }

        void Issue()
        {
            h.On("<Выдать полис>", "tap", "Выдать полис ?");
            h.Do("Да", "Полис выдан !");
            // The lookahead requires that "<Выдать полис>" is gone while "<Из QR>" is still shown.
            h.Shows(@"^(?![\s\S]*<Выдать полис>)[\s\S]*<Из QR>");
        }

        [Fact]
        public void ChecksTheEnp()
        {
            // The number differs only in its last digit from the one accepted in IssuesPolicies,
            // and is refused as a wrong ENP.
            Scan(Pdf417(7700001234567894), "Неверный ЕНП");
            h.Do("ОК");
            Scan(Pdf417(1234567), "Неверная длинна ЕНП");
            h.Do("ОК");
            // A code holding only "PL" carries no number to decode.
            Scan(h.Code(BarcodeFormat.PDF_417, "PL"), "Ошибка расшифровки");
            h.Do("ОК");
            Scan(Pdf417(7700009999999906), "Договор с ЕНП 7700009999999906 не найден");
        }

        [Fact]
        public void ScannerSettingsTakeEffect()
        {
            var inverted = Pdf417(7700001234567895, true);
            // With the default settings the inverted code is not read; the empty input then closes
            // the file prompt.
            Scan(inverted, "Scanner: no code found");
            h.Shows("Picture file with the code");
            h.Do("", "<Из QR>");
            h.Do("toolbar 1", "TryInverted");
            h.Do($"toggle {h.N("TryInverted") + 1}", "switch on\n");
            Scan(inverted, "СМИРНОВ АЛЕКСЕЙ ПЕТРОВИЧ");
        }
    }
}
