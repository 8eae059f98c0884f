/*
 * Checks start-up pieces: the translation singleton, the paging of device menu tiles, and
 * ServerHandler's process, model-file and firewall routines. The server tests change process-wide
 * state, such as the working directory, environment variables and the user's .u2net folder, and
 * put each back in finally. Within polls a condition every 50 ms for up to five seconds, for steps
 * that finish asynchronously. TempDirectory gives each test its own empty folder under the temp
 * path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SelfUI.Handlers;
using SelfUI.Models;
using SelfUI.ViewModel;
using WindowsFirewallHelper;
using Xunit;

namespace SelfUI.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Returns the condition's value after the loop, so a condition that turns true on the last
        /// check still passes. That allows about 5000 / 50 = 100 checks before giving up.
        /// </summary>
        private static bool Within(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000) Thread.Sleep(50);
            return condition();
        }

        private static string TempDirectory()
        {
            // A random name keeps each test's folder apart from leftovers of earlier runs.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Language_TranslateFollowsCurrentLanguage_UnknownKeyUnchanged()
        {
            // A singleton shared by the whole process, which is why finally unsubscribes the
            // handler and resets the language to "TR".
            var language = LanguageViewModel.Instance;
            string changed = null;
            PropertyChangedEventHandler handler = (s, e) => changed = e.PropertyName;
            language.PropertyChanged += handler;
            try
            {
                language.CurrentLanguage = "TR";
                // Translate looks the key up in the current language, so the same key gives a
                // different text after the switch below.
                Assert.Equal("Kredi Kartı", language.Translate("Pos"));

                language.CurrentLanguage = "EN";
                Assert.Equal("CurrentLanguage", changed);
                Assert.Equal("Credit Card", language.Translate("Pos"));
                // A key with no entry comes back unchanged.
                Assert.Equal("NoSuchKey", language.Translate("NoSuchKey"));
            }
            finally
            {
                language.PropertyChanged -= handler;
                language.CurrentLanguage = "TR";
            }
        }

        [Fact]
        public void MenuPages_EndAtTheForwardTile_TheIndexChoosesTheTilesShown()
        {
            // Five tiles in order: "Next" is the forward navigation tile and "Back" a plain
            // navigation tile.
            var device = new DeviceModel { Menus =
            {
                new MenuModel { Name = "Polacard" }, new MenuModel { Name = "Cinedate" }, new MenuModel { Name = "Next", IsNavigation = true, IsFoward = true },
                new MenuModel { Name = "Back", IsNavigation = true }, new MenuModel { Name = "Postcard" },
            } };
            var changed = new System.Collections.Generic.List<string>();
            device.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Page 0 runs up to and including the forward tile: Polacard, Cinedate, Next.
            Assert.Equal("Polacard,Cinedate,Next", string.Join(",", device.CurrentMenus.Select(m => m.Name)));
            // Page 1 holds the tiles after it, Back and Postcard. Changing the index raises
            // PropertyChanged for CurrentMenus.
            device.CurrentMenuPageIndex = 1;
            Assert.Equal("Back,Postcard", string.Join(",", device.CurrentMenus.Select(m => m.Name)));
            Assert.Contains(nameof(DeviceModel.CurrentMenus), changed);
        }

        [Fact]
        public void Server_RunProcessStartsServerExe_KillProcessEndsIt()
        {
            // server.exe is started without arguments, so a copy of bash stands in: run
            // non-interactively it first reads BASH_ENV, which waits on a fifo for up to 60 s. The
            // fifo is made beforehand: a child that ends while GetProcess lists the processes
            // makes Mono throw on its name.
            string dir = TempDirectory();
            string previous = Directory.GetCurrentDirectory();
            // Copied under the name RunProcess starts, into the folder that becomes the working
            // directory.
            File.Copy("/bin/bash", Path.Combine(dir, "server.exe"));
            Process.Start("mkfifo", Path.Combine(dir, "fifo")).WaitForExit();
            // Opening the fifo with <> for both reading and writing returns at once, so only the
            // read, with its 60 s timeout, blocks.
            File.WriteAllText(Path.Combine(dir, "wait.sh"), "read -t 60 <> fifo\n");
            Environment.SetEnvironmentVariable("BASH_ENV", Path.Combine(dir, "wait.sh"));
            Directory.SetCurrentDirectory(dir);
            try
            {
                ServerHandler.RunProcess();
                // Polled with Within because the started process may not show up immediately.
                Assert.True(Within(ServerHandler.IsProcessRunning));

                // Taken before KillProcess so the test can wait on that same process object
                // afterwards.
                Process server = ServerHandler.GetProcess();
                ServerHandler.KillProcess();
                Assert.True(server.WaitForExit(5000));
                Assert.False(ServerHandler.IsProcessRunning());
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                // Cleared so later bash processes started by the tests don't source wait.sh.
                Environment.SetEnvironmentVariable("BASH_ENV", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Server_CheckOnnx_CopiesBothModelsIntoU2net()
        {
            // Mono reads the user's profile once per process, so the real .u2net is used and put
            // back afterwards.
            string[] names = { "u2net.onnx", "u2net_human_seg.onnx" };
            string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".u2net");
            bool hadTarget = Directory.Exists(target);
            // Keeps the bytes of any model already in .u2net, null where none exists, so finally
            // can put them back.
            var saved = names.ToDictionary(n => n, n => File.Exists(Path.Combine(target, n)) ? File.ReadAllBytes(Path.Combine(target, n)) : null);
            string dir = TempDirectory();
            string previous = Directory.GetCurrentDirectory();
            // Each fake model holds a distinct text, so the asserts can tell which file landed
            // where.
            foreach (string name in names) File.WriteAllText(Path.Combine(dir, name), "model " + name);
            Directory.SetCurrentDirectory(dir);
            try
            {
                // CheckOnnx reads both files from the working directory and writes them into the
                // .u2net folder under the user profile.
                ServerHandler.CheckOnnx();

                foreach (string name in names)
                    Assert.Equal("model " + name, File.ReadAllText(Path.Combine(target, name)));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                foreach (string name in names)
                {
                    File.Delete(target + @"\" + name);
                    // A saved model is written back; otherwise the copy made by the test is
                    // removed.
                    if (saved[name] != null) File.WriteAllBytes(Path.Combine(target, name), saved[name]);
                    else File.Delete(Path.Combine(target, name));
                }
                // The folder is removed only when the test created it.
                if (!hadTarget) Directory.Delete(target, true);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Server_PolicyControl_AddsFourRulesOnce()
        {
            string file = Path.Combine(TempDirectory(), "rules.txt");
            // Points the firewall routine at a rule file inside a new temp folder, where no file
            // exists yet.
            Environment.SetEnvironmentVariable("SELFUI_FIREWALL_RULES", file);
            try
            {
                ServerHandler.PolicyControl();
                var rules = FirewallManager.Instance.Rules.Select(r => $"{r.Name} {r.Direction}").OrderBy(r => r).ToArray();
                // Sorted name-and-direction pairs: one inbound and one outbound rule each for
                // selfui and server.
                Assert.Equal(new[] { "selfui Inbound", "selfui Outbound", "server Inbound", "server Outbound" }, rules);

                ServerHandler.PolicyControl();
                // A second call adds nothing, leaving the count at four.
                Assert.Equal(4, FirewallManager.Instance.Rules.Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SELFUI_FIREWALL_RULES", null);
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}
