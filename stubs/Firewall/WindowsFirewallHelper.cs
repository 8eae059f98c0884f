// Stand-in for WindowsFirewallHelper. Declarations only until the "Start and screens" issue.
using System;
using System.Collections.Generic;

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
        public static IFirewall Instance => throw new NotImplementedException("Start and screens");
    }
}
