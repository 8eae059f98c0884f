using System;
using System.Threading;
using System.Threading.Tasks;

namespace Manager.HuginHandlers
{
    public static class HuginHandler
    {
        public static bool IsConnected { get; set; }
        public static event EventHandler Connected;
        public static event EventHandler<HuginPaymentResult> PaymentHandler;
        public static event EventHandler<ExceptionModel> ExceptionHandler;
        public static event EventHandler EndOfDayCompleted;

        public static void Init() => throw new NotImplementedException("Payments");
        public static Task ConnectAsync(CancellationToken cancellationToken) => throw new NotImplementedException("Payments");
        public static void EndOfDay() => throw new NotImplementedException("Payments");
        public static void Disconnect() => throw new NotImplementedException("Payments");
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
