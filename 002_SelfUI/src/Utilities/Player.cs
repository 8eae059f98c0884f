using System;
using SelfUI.Enums;

namespace SelfUI.Utilities
{
    public static class Player
    {
        public static void Play(SOUND_TYPE soundType, string language = "TR") => throw new NotImplementedException("Start and screens");
    }
}
