/*
 * Drives the payment handlers against stub devices and a local stub server, checking their
 * results, events and messages. Environment variables decide whether a device is present; each
 * test sets them through EnvVar, which puts the previous value back when the using scope ends.
 * Each device test calls the handler's Init before attaching handlers and acting. It then checks
 * success flags, event payloads, and the failure messages returned when no device is configured.
 * The QR tests start a QRPaymentServer on port 18082 and mark payments paid through it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Manager.HuginHandlers;
using Manager.ValidatorHandlers;
using SelfUI.Handlers;
using Stubs.Payments;
using Xunit;

namespace SelfUI.Tests
{
    public class PaymentTests
    {
        /// <summary>Sets an environment variable for one test and restores it afterwards.</summary>
        private sealed class EnvVar : IDisposable
        {
            private readonly string _name;
            /// <summary>
            /// The value before the change, null when the variable was unset, so Dispose also
            /// removes a variable the test created.
            /// </summary>
            private readonly string _old;

            public EnvVar(string name, string value)
            {
                _name = name;
                _old = Environment.GetEnvironmentVariable(name);
                // A null value removes the variable for the test's duration, which is how the
                // tests make a device absent.
                Environment.SetEnvironmentVariable(name, value);
            }

            public void Dispose() => Environment.SetEnvironmentVariable(_name, _old);
        }

        [Fact]
        public void Validator_StacksInsertedNote_UntilDisconnected()
        {
            using var port = new EnvVar("SELFUI_VALIDATOR_PORT", "COM7");
            var stacked = new List<double>();
            ValidatorHandler.Init();
            // Attached after Init, on the Validator object present once Init has run.
            ValidatorHandler.Validator.Stacked += (sender, value) => stacked.Add(value);

            Assert.True(ValidatorHandler.Search().Success);
            Assert.True(ValidatorHandler.Connect().Success);
            // InsertNote on the stub device at the configured port returns whether the note was
            // taken. A taken 50 shows up once in stacked as 50.0.
            BillValidatorDevice device = BillValidatorDevice.At("COM7");
            Assert.True(device.InsertNote(50));
            Assert.Equal(new[] { 50.0 }, stacked);

            ValidatorHandler.Disconnect();
            // After Disconnect the same device refuses the note, and no further Stacked value
            // arrives.
            Assert.False(device.InsertNote(20));
            Assert.Equal(new[] { 50.0 }, stacked);
        }

        [Fact]
        public void Validator_NotPresent_SearchAndConnectFailWithMessage()
        {
            using var port = new EnvVar("SELFUI_VALIDATOR_PORT", null);
            ValidatorHandler.Init();

            ValidatorResult search = ValidatorHandler.Search();
            Assert.False(search.Success);
            Assert.Equal("Para kabul cihazı bulunamadı.", search.Message);
            // Connect fails with the same text that Search gave.
            Assert.Equal(search.Message, ValidatorHandler.Connect().Message);
        }

        [Fact]
        public async Task Hugin_Connect_RaisesConnected_EndOfDay_RaisesCompleted()
        {
            using var terminal = new EnvVar("SELFUI_HUGIN_TERMINAL", "T1001");
            HuginHandler.Init();
            int connected = 0, completed = 0;
            HuginHandler.Connected += (sender, e) => connected++;
            HuginHandler.EndOfDayCompleted += (sender, e) => completed++;

            // Connected has been raised once by the time the awaited call returns, and IsConnected
            // then reads true.
            await HuginHandler.ConnectAsync(CancellationToken.None);
            Assert.Equal(1, connected);
            Assert.True(HuginHandler.IsConnected);

            // EndOfDay is not awaited, so EndOfDayCompleted must have fired before it returns for
            // the count to be 1.
            HuginHandler.EndOfDay();
            Assert.Equal(1, completed);
        }

        [Fact]
        public async Task Hugin_Sale_DeclinedByDefault_ApprovedWithPresentedCard()
        {
            using var terminal = new EnvVar("SELFUI_HUGIN_TERMINAL", "T1001");
            HuginHandler.Init();
            var results = new List<HuginPaymentResult>();
            HuginHandler.PaymentHandler += (sender, e) => results.Add(e);

            await HuginHandler.SaleAsync(100);
            // With no card presented, the first sale comes back declined.
            Assert.False(results[0].IsSuccess);

            // Presenting a card on the terminal that Find returns makes the next sale approve.
            HuginTerminal.Find().PresentCard("4543601234567890");
            await HuginHandler.SaleAsync(100);
            HuginPaymentResult sale = results[1];
            Assert.True(sale.IsSuccess);
            // The card is masked: 4543601234567890 keeps its first six digits (454360) and last
            // four (7890), and the middle six become asterisks.
            Assert.Equal("454360******7890", sale.Card);
            Assert.Equal("T1001", sale.TerminalId);
            Assert.Equal("VISA", sale.PaymentType);
            Assert.Matches("^[0-9]{6}$", sale.AuthorizationCode);
            Assert.False(string.IsNullOrEmpty(sale.ReferanceNo));
            Assert.False(string.IsNullOrEmpty(sale.BatchNo));
            // Date is today's local date in dd.MM.yyyy form.
            Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), sale.Date);
        }

        [Fact]
        public async Task Hugin_NoTerminal_ConnectThrows_SaleReportsFailure()
        {
            using var terminal = new EnvVar("SELFUI_HUGIN_TERMINAL", null);
            HuginHandler.Init();
            var errors = new List<ExceptionModel>();
            var results = new List<HuginPaymentResult>();
            HuginHandler.ExceptionHandler += (sender, e) => errors.Add(e);
            HuginHandler.PaymentHandler += (sender, e) => results.Add(e);

            // With no terminal configured, ConnectAsync throws rather than reporting through the
            // events.
            await Assert.ThrowsAsync<InvalidOperationException>(() => HuginHandler.ConnectAsync(CancellationToken.None));
            Assert.False(HuginHandler.IsConnected);

            // SaleAsync does not throw here. It raises ExceptionHandler once and hands a failed
            // result with the not-found text to PaymentHandler.
            await HuginHandler.SaleAsync(100);
            Assert.Single(errors);
            Assert.False(results[0].IsSuccess);
            Assert.Equal("Hugin POS cihazı bulunamadı.", results[0].PayResult);
        }

        [Fact]
        public async Task QRPayment_NewPaymentUnpaid_PaidAfterTestMarksIt()
        {
            using var server = new QRPaymentServer(18082);

            QRPaymentResult created = await QRPaymentHandler.CreateAsync(100);
            Assert.True(created.Success, created.Message);
            Assert.False(created.IsPaid);
            // The QR content embeds the payment Id, and a new payment checks as unpaid.
            Assert.Contains(created.Id, created.QRContent);
            Assert.False((await QRPaymentHandler.CheckAsync(created.Id)).IsPaid);

            // MarkPaid on the stub server returns true for a known Id, and only after it does
            // CheckAsync report IsPaid.
            Assert.True(server.MarkPaid(created.Id));
            QRPaymentResult checkedPayment = await QRPaymentHandler.CheckAsync(created.Id);
            Assert.True(checkedPayment.Success);
            Assert.True(checkedPayment.IsPaid);
        }

        [Fact]
        public async Task QRPayment_UnknownPaymentOrNoService_Fails()
        {
            using (var server = new QRPaymentServer(18082))
                Assert.False((await QRPaymentHandler.CheckAsync("missing")).Success);

            // The server was disposed at the end of the using statement, so creation now fails
            // with a message starting with this prefix.
            QRPaymentResult created = await QRPaymentHandler.CreateAsync(100);
            Assert.False(created.Success);
            Assert.StartsWith("QR ödeme oluşturulamadı", created.Message);
        }
    }
}
