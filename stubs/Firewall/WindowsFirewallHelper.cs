// Stand-in for WindowsFirewallHelper (Windows Firewall): the rules live in a text file, one rule a
// line (name, direction, action, program, tab separated). The file is named by the environment
// variable SELFUI_FIREWALL_RULES, else %LOCALAPPDATA%\SelfUI\firewall-rules.txt.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace WindowsFirewallHelper
{
    public enum FirewallAction { Block, Allow }

    public enum FirewallDirection { Inbound, Outbound }

    public interface IFirewallRule
    {
        string Name { get; }
        FirewallDirection Direction { get; set; }
    }

    public interface IFirewall
    {
        ICollection<IFirewallRule> Rules { get; }
        IFirewallRule CreateApplicationRule(string name, FirewallAction action, string filename);
    }

    public static class FirewallManager
    {
        public static IFirewall Instance { get; } = new FileFirewall();
    }

    internal class FileFirewallRule : IFirewallRule
    {
        public string Name { get; set; }
        public FirewallDirection Direction { get; set; } = FirewallDirection.Inbound;
        public FirewallAction Action { get; set; }
        public string ApplicationName { get; set; }
    }

    internal class FileFirewall : IFirewall
    {
        private static string FilePath => Environment.GetEnvironmentVariable("SELFUI_FIREWALL_RULES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelfUI", "firewall-rules.txt");

        // Read anew on each call, so the list is what the file holds now.
        public ICollection<IFirewallRule> Rules
        {
            get
            {
                var rules = File.Exists(FilePath)
                    ? File.ReadAllLines(FilePath).Where(l => l.Length > 0).Select(l => l.Split('\t')).Select(f => (IFirewallRule)new FileFirewallRule
                    {
                        Name = f[0],
                        Direction = (FirewallDirection)Enum.Parse(typeof(FirewallDirection), f[1]),
                        Action = (FirewallAction)Enum.Parse(typeof(FirewallAction), f[2]),
                        ApplicationName = f[3],
                    }).ToList()
                    : new List<IFirewallRule>();
                return new RuleFile(rules);
            }
        }

        public IFirewallRule CreateApplicationRule(string name, FirewallAction action, string filename)
        {
            return new FileFirewallRule { Name = name, Action = action, ApplicationName = filename };
        }

        /// <summary>
        /// Only InsertItem is overridden, so Remove, Clear or changing a rule's Direction alters
        /// only this in-memory copy and not the file, while the real library's rule collection and
        /// rule properties apply such changes to Windows Firewall.
        /// </summary>
        private class RuleFile : Collection<IFirewallRule>
        {
            public RuleFile(IList<IFirewallRule> rules) : base(rules) { }

            protected override void InsertItem(int index, IFirewallRule item)
            {
                var rule = (FileFirewallRule)item;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.AppendAllText(FilePath, $"{rule.Name}\t{rule.Direction}\t{rule.Action}\t{rule.ApplicationName}{Environment.NewLine}");
                base.InsertItem(index, item);
            }
        }
    }
}
