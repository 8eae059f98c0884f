using System;

namespace Manager.ValidatorHandlers
{
    public static class ValidatorHandler
    {
        public static BillValidator Validator { get; set; }

        public static void Init() => throw new NotImplementedException("Payments");
        public static ValidatorResult Search() => throw new NotImplementedException("Payments");
        public static ValidatorResult Connect() => throw new NotImplementedException("Payments");
        public static void Disconnect() => throw new NotImplementedException("Payments");
    }

    public class BillValidator
    {
        public event EventHandler<double> Stacked;
    }

    public class ValidatorResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
