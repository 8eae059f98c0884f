/*
 * Keeps one shared terminal connection in static state that every method reads: ConnectAsync finds
 * and opens the device off the caller's thread, and Disconnect closes it. EndOfDay and SaleAsync
 * both require that connection, and SaleAsync opens it first when needed. Call Init before
 * attaching handlers, since it clears them. EndOfDay and SaleAsync never throw to the caller, but
 * ConnectAsync does.
 */
using SelfUI.Handlers;
using Stubs.Payments;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Manager.HuginHandlers
{
    /// <summary>
    /// Drives the Hugin card terminal. ConnectAsync raises Connected, EndOfDay raises
    /// EndOfDayCompleted, SaleAsync reports through PaymentHandler; terminal errors go to
    /// ExceptionHandler. Like a device's own events, those after an await come on a pool thread.
    /// </summary>
    public static class HuginHandler
    {
        /// <summary>
        /// Set true only after Open has returned, and cleared by Disconnect. Because it is publicly
        /// settable, callers also check _terminal.
        /// </summary>
        public static bool IsConnected { get; set; }
        public static event EventHandler Connected;
        public static event EventHandler<HuginPaymentResult> PaymentHandler;
        public static event EventHandler<ExceptionModel> ExceptionHandler;
        public static event EventHandler EndOfDayCompleted;

        /// <summary>
        /// Set by ConnectAsync and cleared by Disconnect.
        /// </summary>
        private static HuginTerminal _terminal;

        /// <summary>Starts afresh: closes any connection and drops the handlers attached before.</summary>
        [LogAspect]
        public static void Init()
        {
            // Runs first, so any open terminal is closed before the handlers that would hear about
            // it are dropped.
            Disconnect();
            Connected = null;
            PaymentHandler = null;
            ExceptionHandler = null;
            EndOfDayCompleted = null;
        }

        public static async Task ConnectAsync(CancellationToken cancellationToken)
        {
            // The token only stops the task if it is cancelled before the task starts. A missing
            // device or a failing Open propagates to the caller.
            _terminal = await Task.Run(() =>
            {
                HuginTerminal terminal = HuginTerminal.Find();
                if (terminal == null)
                    throw new InvalidOperationException("Hugin POS cihazı bulunamadı.");
                terminal.Open();
                return terminal;
            }, cancellationToken).ConfigureAwait(false);
            IsConnected = true;
            Connected?.Invoke(null, EventArgs.Empty);
        }

        [LogAspect]
        public static void EndOfDay()
        {
            try
            {
                // Runs on the caller's thread. A throwing EndOfDayCompleted subscriber is also
                // reported through ExceptionHandler, because it is invoked inside the try.
                if (!IsConnected || _terminal == null)
                    throw new InvalidOperationException("Hugin POS cihazı bağlı değil.");
                _terminal.EndOfDay();
                EndOfDayCompleted?.Invoke(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel { Exception = ex });
            }
        }

        [LogAspect]
        public static void Disconnect()
        {
            // If Close throws, the field and IsConnected keep their old values.
            _terminal?.Close();
            _terminal = null;
            IsConnected = false;
        }

        /// <summary>
        /// Starts a card sale for the amount and raises PaymentHandler with its outcome. An error
        /// is raised through ExceptionHandler and reported as a failed payment.
        /// </summary>
        public static async Task SaleAsync(double amount)
        {
            HuginPaymentResult result;
            try
            {
                // The first connection of the day runs the end of day, which disconnects again,
                // so a sale connects at most twice.
                for (int attempt = 0; attempt < 2 && !IsConnected; attempt++)
                    await ConnectAsync(CancellationToken.None).ConfigureAwait(false);
                // Covers IsConnected being true while _terminal is null. A failed ConnectAsync has
                // already jumped to the catch.
                if (!IsConnected || _terminal == null)
                    throw new InvalidOperationException("Hugin POS cihazı bağlı değil.");

                // A local copy, so the pool-thread sale keeps this terminal even if Disconnect
                // clears the field meanwhile.
                HuginTerminal terminal = _terminal;
                // A double too large for decimal throws OverflowException, which ends as a failed
                // result.
                HuginSale sale = await Task.Run(() => terminal.Sale((decimal)amount)).ConfigureAwait(false);
                // PayResult joins code and message with a space, so code 05 and message DECLINED
                // give "05 DECLINED". Date is day.month.year and Time is 24-hour.
                result = new HuginPaymentResult
                {
                    IsSuccess = sale.Approved,
                    PayResult = $"{sale.ResponseCode} {sale.Message}",
                    Card = sale.MaskedCard,
                    TerminalId = sale.TerminalId,
                    BatchNo = sale.BatchNo.ToString(),
                    StanNo = sale.Stan.ToString(),
                    AuthorizationCode = sale.AuthorizationCode,
                    Date = sale.Time.ToString("dd.MM.yyyy"),
                    Time = sale.Time.ToString("HH:mm:ss"),
                    ReferanceNo = sale.ReferenceNo,
                    MerchantId = sale.MerchantId,
                    AcquirerId = sale.AcquirerId,
                    PaymentType = sale.CardType
                };
            }
            catch (Exception ex)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel { Exception = ex });
                // Only IsSuccess and PayResult are set, and every other field stays null.
                result = new HuginPaymentResult { IsSuccess = false, PayResult = ex.Message };
            }
            // Raised once per call on both paths, unless an ExceptionHandler subscriber throws. A
            // throwing subscriber here faults the returned task.
            PaymentHandler?.Invoke(null, result);
        }
    }

    public class HuginPaymentResult : EventArgs
    {
        public bool IsSuccess { get; set; }
        public string PayResult { get; set; }
        public string Card { get; set; }
        public string TerminalId { get; set; }
        public string BatchNo { get; set; }
        public string StanNo { get; set; }
        public string AuthorizationCode { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string ReferanceNo { get; set; }
        public string MerchantId { get; set; }
        public string AcquirerId { get; set; }
        public string PaymentType { get; set; }
    }

    public class ExceptionModel : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
