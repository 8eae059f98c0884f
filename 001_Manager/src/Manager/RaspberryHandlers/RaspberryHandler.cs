using System;
using System.Collections.Generic;

namespace Manager.RaspberryHandlers
{
    public static class RaspberryHandler
    {
        public static RaspberryResult Send(List<Tuple<int, int>> pins) => throw new NotImplementedException("Print and light");
    }

    public class RaspberryResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
