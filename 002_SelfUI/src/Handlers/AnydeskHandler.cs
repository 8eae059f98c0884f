using System;

namespace SelfUI.Handlers
{
    public static class AnydeskHandler
    {
        public static string GetAnydeskId() => throw new NotImplementedException("Logging");
    }
}
