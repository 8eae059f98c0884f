/*
 * Looks for AnyDesk.exe under the 32-bit Program Files folder first, then the 64-bit one. It runs
 * the first executable it finds with --get-id and returns its trimmed standard output when the
 * process exits with code 0. Every other outcome, thrown errors included, yields an empty string,
 * so callers never see an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SelfUI.Handlers
{
    public static class AnydeskHandler
    {
        /// <summary>
        /// Asks the installed AnyDesk for this machine's id. Returns an empty string when AnyDesk is
        /// not installed or does not answer.
        /// </summary>
        public static string GetAnydeskId()
        {
            try
            {
                var path = new[] { Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.ProgramFiles }
                    .Select(Environment.GetFolderPath)
                    .Where(folder => folder.Length > 0)
                    .Select(folder => Path.Combine(folder, "AnyDesk", "AnyDesk.exe"))
                    .FirstOrDefault(File.Exists);
                if (path == null)
                    return string.Empty;

                var startInfo = new ProcessStartInfo(path, "--get-id")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(startInfo))
                {
                    // Output is read to the end before WaitForExit, so a full output pipe cannot
                    // block the child while this call waits for it.
                    var id = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 ? id.Trim() : string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
