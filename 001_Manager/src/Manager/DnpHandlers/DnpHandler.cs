using System;

namespace Manager.DnpHandlers
{
    public static class DnpHandler
    {
        public static DnpResult Check() => throw new NotImplementedException("Print and light");
        public static DnpResult Print(string imagePath, int copies, bool isCut) => throw new NotImplementedException("Print and light");
    }

    public class DnpResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int Count { get; set; }
    }
}
