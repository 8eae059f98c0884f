/*
 * Controls a helper program named server: finding it by process name, killing it, starting a fresh
 * elevated copy from the working directory, and checking whether it runs. It also copies two ONNX
 * files into a .u2net folder in the user profile and adds firewall allow rules for selfui.exe and
 * server.exe. Methods marked LogAspect are logged on entry, exit and exception. Every catch
 * rethrows, so callers still see each error.
 */
using MethodDecorator.Fody.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WindowsFirewallHelper;

namespace SelfUI.Handlers
{
    public static class ServerHandler
    {
        [LogAspect]
        public static Process GetProcess()
        {
            try
            {
                var processes = Process.GetProcesses();
                // The name must match exactly and case-sensitively, without the .exe extension.
                // The other Process objects are disposed to release their handles. The returned
                // one, or null if none matches, is the caller's to dispose.
                var process = processes.FirstOrDefault(p => p.ProcessName.Equals("server"));
                foreach (var other in processes.Where(p => p != process)) other.Dispose();
                return process;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        [LogAspect]
        public static void KillProcess()
        {
            try
            {
                // A null result is allowed in using; nothing is disposed then.
                using (var process = GetProcess())
                {
                    // Only the first matching process is killed, and this call waits for it to
                    // exit.
                    if (process != null)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        [LogAspect]
        public static void RunProcess()
        {
            try
            {
                // The old instance is killed first so the new start does not run alongside it.
                KillProcess();
                // Disposing the Process object after Start frees only its handle; the started
                // program keeps running.
                using (var process = new Process())
                {
                    process.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                    process.StartInfo.FileName = "server.exe";
                    process.StartInfo.Arguments = "";

                    process.StartInfo.UseShellExecute = true;
                    // The runas verb needs UseShellExecute and asks Windows for elevation. If the
                    // user declines, Start throws and the error is rethrown.
                    process.StartInfo.Verb = "runas";

                    process.Start();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        [LogAspect]
        public static bool IsProcessRunning()
        {
            try
            {
                using (var process = GetProcess())
                {
                    if (process != null) return true;
                    else return false;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        [LogAspect]
        public static void CheckOnnx()
        {
            try
            {
                var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".u2net");
                if (!Directory.Exists(appFolder)) Directory.CreateDirectory(appFolder);


                string sourceFile1 = Path.Combine(Directory.GetCurrentDirectory(), "u2net.onnx");
                string destinationDirectory1 = appFolder + @"\";


                // Any existing copy is overwritten. A missing source file throws, and then the
                // second file is not copied.
                File.Copy(sourceFile1, destinationDirectory1 + Path.GetFileName(sourceFile1), true);

                // Kaynak ve hedef dizin yolları
                string sourceFile2 = Path.Combine(Directory.GetCurrentDirectory(), "u2net_human_seg.onnx");
                string destinationDirectory2 = appFolder + @"\";

                // Dosyayı kopyala ve üzerine yaz (false parametresi üzerine yazmayı kapatır)
                File.Copy(sourceFile2, destinationDirectory2 + Path.GetFileName(sourceFile2), true);

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// This method is not logged and has no try, so firewall errors go straight to the caller.
        /// </summary>
        public static void PolicyControl()
        {
            // One snapshot is checked for both names. Each pair of rules shares one name, so an
            // existing rule with that name, in either direction, skips adding both. The exe path
            // is fixed from the current directory at the time of the call.
            var rules = FirewallManager.Instance.Rules.ToArray();
            if (rules.FirstOrDefault(a => a.Name == "selfui") == default)
            {
                var outboundRule = FirewallManager.Instance.CreateApplicationRule(
                                  "selfui", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "selfui.exe"));
                outboundRule.Direction = FirewallDirection.Outbound;
                FirewallManager.Instance.Rules.Add(outboundRule);
                var inboundRule = FirewallManager.Instance.CreateApplicationRule(
                            "selfui", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "selfui.exe"));
                inboundRule.Direction = FirewallDirection.Inbound;
                FirewallManager.Instance.Rules.Add(inboundRule);
            }
            if (rules.FirstOrDefault(a => a.Name == "server") == default)
            {
                var outboundRule = FirewallManager.Instance.CreateApplicationRule(
                                  "server", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "server.exe"));
                outboundRule.Direction = FirewallDirection.Outbound;
                FirewallManager.Instance.Rules.Add(outboundRule);
                var inboundRule = FirewallManager.Instance.CreateApplicationRule(
                            "server", FirewallAction.Allow, Path.Combine(Directory.GetCurrentDirectory(), "server.exe"));
                inboundRule.Direction = FirewallDirection.Inbound;
                FirewallManager.Instance.Rules.Add(inboundRule);
            }
        }
    }
}
