using System;

namespace Manager.KodakHandlers
{
    public static class KodakHandler
    {
        public static KodakResult Check() => throw new NotImplementedException("Print and light");
        public static KodakResult Print(string imagePath, int copies, bool isCut) => throw new NotImplementedException("Print and light");
    }

    public class KodakResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int Count { get; set; }
    }
}
