/*
 * Checks that the QR parser on the task list's page model refuses each malformed application code
 * with its own message. Fields are split by "^": the id and the signing date come first, and the
 * birth date and state name come last. Each case breaks one field: too few fields, an empty or
 * non-numeric id, an empty or non-dd.MM.yyyy signing date, or an empty or impossible birth date.
 */
using System;
using LorbeRo.PageModels;
using Xunit;

namespace LorbeRo.Tests
{
    /// <summary>The checks of an application's QR code fields, each with its message.</summary>
    public class QrTests
    {
        [Theory]
        [InlineData("8^06.06.2025^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^08.08.1988", "Неверный QR код")]
        [InlineData("^06.06.2025^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^08.08.1988^Новая", "Отсутствует ID заявки")]
        [InlineData("8a^06.06.2025^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^08.08.1988^Новая", "Неверный ID заявки")]
        [InlineData("8^^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^08.08.1988^Новая", "Отсутствует дата подписания заявки")]
        [InlineData("8^2025-06-06^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^08.08.1988^Новая", "Неверная дата подписания заявки")]
        [InlineData("8^06.06.2025^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^^Новая", "Отсутствует дата рождения")]
        [InlineData("8^06.06.2025^5000008912345677^770004508^ФЕДОРОВА^ИРИНА^ПАВЛОВНА^31.02.1988^Новая", "Неверная дата рождения")]
        public void RefusesAWrongField(string qr, string message)
        {
            // The model is built with three nulls and still parses. Assert.Throws needs exactly
            // Exception, not a subclass.
            var e = Assert.Throws<Exception>(() => new TaskListPageModel(null, null, null).GetDocInfoFromQr(qr));
            Assert.Equal(message, e.Message);
        }
    }
}
