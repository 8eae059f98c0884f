// Stand-in for the kiosk's bill validator on its serial port. A validator is attached only at the
// port named by the environment variable SELFUI_VALIDATOR_PORT. It stacks a note only while it is
// open and enabled, and only a test's own InsertNote call puts one in.
using System;
using System.Collections.Generic;
using System.IO;

namespace Stubs.Payments
{
    public class BillValidatorDevice
    {
        private static readonly Dictionary<string, BillValidatorDevice> Devices = new Dictionary<string, BillValidatorDevice>();

        public string PortName { get; }
        public bool IsOpen { get; private set; }
        public bool IsEnabled { get; private set; }

        /// <summary>Raised with the note's value each time a note is stacked.</summary>
        public event EventHandler<double> NoteStacked;

        private BillValidatorDevice(string portName)
        {
            PortName = portName;
        }

        /// <summary>The ports where a validator answers; empty when none is attached.</summary>
        public static string[] Find()
        {
            string port = Environment.GetEnvironmentVariable("SELFUI_VALIDATOR_PORT");
            return string.IsNullOrEmpty(port) ? new string[0] : new[] { port };
        }

        /// <summary>The validator attached at the port; throws when none answers there.</summary>
        public static BillValidatorDevice At(string portName)
        {
            if (Array.IndexOf(Find(), portName) < 0)
                throw new IOException($"No bill validator answers on {portName}.");
            lock (Devices)
            {
                if (!Devices.TryGetValue(portName, out BillValidatorDevice device))
                    Devices[portName] = device = new BillValidatorDevice(portName);
                return device;
            }
        }

        public void Open()
        {
            At(PortName);
            IsOpen = true;
        }

        /// <summary>Lets the validator take notes (open first).</summary>
        public void Enable()
        {
            if (!IsOpen)
                throw new InvalidOperationException($"{PortName} is not open.");
            IsEnabled = true;
        }

        public void Close()
        {
            IsEnabled = false;
            IsOpen = false;
        }

        /// <summary>
        /// A customer puts a note in. The validator stacks it while enabled and raises NoteStacked;
        /// otherwise it hands the note back. Returns whether it was stacked.
        /// </summary>
        public bool InsertNote(double value)
        {
            if (!IsOpen || !IsEnabled || value <= 0)
                return false;
            NoteStacked?.Invoke(this, value);
            return true;
        }
    }
}
