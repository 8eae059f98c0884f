using System;
using System.IO;
using System.Media;
using System.Reflection;
using SelfUI.Enums;
using SelfUI.Handlers;

namespace SelfUI.Utilities
{
    public static class Player
    {
        /// <summary>
        /// Plays Resources/Sounds/{language}/{soundType}.wav without waiting for it to end. A sound
        /// that cannot be played is only logged.
        /// </summary>
        public static void Play(SOUND_TYPE soundType, string language = "TR")
        {
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Sounds", language, $"{soundType}.wav");
                // Loaded here, so a missing file throws on this thread and not on the player's.
                var player = new SoundPlayer(path);
                player.Load();
                player.Play();
            }
            catch (Exception ex)
            {
                LogHandler.Log($"Sound {soundType} ({language}) could not be played: {ex.Message}");
            }
        }
    }
}
