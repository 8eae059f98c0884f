// Stand-in for Solid.Arduino and ArduinoUploader, with only what ArduinoHandler calls.
// EnhancedSerialConnection.Find probes the serial ports for a board that answers the Firmata
// report-version request; ArduinoSession writes Firmata pin-mode and pin-value messages to it.
// ArduinoSketchUploader reads and checks the Intel HEX file it is given; the upload itself is a
// plain stand-in that writes nothing to the board.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;

namespace Solid.Arduino
{
    public interface ISerialConnection : IDisposable
    {
        string PortName { get; }
        void Open();
        void Close();
        void Write(byte[] buffer);
    }

    public class EnhancedSerialConnection : ISerialConnection
    {
        private const int BaudRate = 57600;
        private const byte ReportVersion = 0xF9;
        // DTR stays off (the default), so opening the port does not reset the board and a running
        // Firmata answers at once.
        private const int AnswerTimeoutMs = 1000;

        private SerialPort _port;

        public string PortName { get; }

        private EnhancedSerialConnection(string portName)
        {
            PortName = portName;
        }

        /// <summary>
        /// The first serial port where a board answers the Firmata report-version request, left
        /// open; null when none answers.
        /// </summary>
        public static ISerialConnection Find()
        {
            foreach (string portName in SerialPort.GetPortNames())
            {
                var connection = new EnhancedSerialConnection(portName);
                try
                {
                    connection.Open();
                    connection.Write(new[] { ReportVersion });
                    if (connection.AnswersVersion())
                        return connection;
                }
                catch (Exception)
                {
                    // A port that cannot be opened or read holds no board.
                }
                connection.Close();
            }
            return null;
        }

        // The answer is 0xF9, major, minor; anything the board sends before it is skipped.
        private bool AnswersVersion()
        {
            _port.ReadTimeout = AnswerTimeoutMs;
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(AnswerTimeoutMs);
            while (DateTime.UtcNow < deadline)
            {
                if (_port.ReadByte() != ReportVersion)
                    continue;
                int major = _port.ReadByte();
                int minor = _port.ReadByte();
                return major < 0x80 && minor < 0x80;
            }
            return false;
        }

        public void Open()
        {
            if (_port != null && _port.IsOpen)
                return;
            _port = new SerialPort(PortName, BaudRate, Parity.None, 8, StopBits.One);
            _port.Open();
        }

        public void Close()
        {
            _port?.Close();
            _port = null;
        }

        public void Write(byte[] buffer)
        {
            if (_port == null || !_port.IsOpen)
                throw new InvalidOperationException($"{PortName} is not open.");
            _port.Write(buffer, 0, buffer.Length);
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class ArduinoSession : IDisposable
    {
        private const byte SetPinMode = 0xF4;
        private const byte SetDigitalPinValue = 0xF5;
        private const byte AnalogMessage = 0xE0;
        private const byte StartSysex = 0xF0;
        private const byte ExtendedAnalog = 0x6F;
        private const byte EndSysex = 0xF7;

        private readonly ISerialConnection _connection;
        private readonly Dictionary<int, Firmata.PinMode> _modes = new Dictionary<int, Firmata.PinMode>();

        public ArduinoSession(ISerialConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public void SetDigitalPinMode(int pinNumber, Firmata.PinMode mode)
        {
            _connection.Write(new[] { SetPinMode, (byte)pinNumber, (byte)mode });
            _modes[pinNumber] = mode;
        }

        /// <summary>
        /// On a PWM pin the level is the duty (0-255) and goes as an analog message; on any other
        /// pin a non-zero level sets it high.
        /// </summary>
        public void SetDigitalPin(int pinNumber, int level)
        {
            if (_modes.TryGetValue(pinNumber, out Firmata.PinMode mode) && mode == Firmata.PinMode.PwmOutput)
            {
                byte lsb = (byte)(level & 0x7F), msb = (byte)((level >> 7) & 0x7F);
                if (pinNumber < 16)
                    _connection.Write(new[] { (byte)(AnalogMessage | pinNumber), lsb, msb });
                else
                    _connection.Write(new[] { StartSysex, ExtendedAnalog, (byte)pinNumber, lsb, msb, EndSysex });
            }
            else
            {
                _connection.Write(new[] { SetDigitalPinValue, (byte)pinNumber, (byte)(level != 0 ? 1 : 0) });
            }
        }

        public void Dispose() { }
    }
}

namespace Solid.Arduino.Firmata
{
    /// <summary>Firmata pin modes, valued as the protocol numbers them.</summary>
    public enum PinMode
    {
        DigitalInput = 0,
        DigitalOutput = 1,
        AnalogInput = 2,
        PwmOutput = 3,
    }
}

namespace ArduinoUploader
{
    public class ArduinoSketchUploaderOptions
    {
        public string FileName { get; set; }
        public string PortName { get; set; }
        public ArduinoUploader.Hardware.ArduinoModel ArduinoModel { get; set; }
    }

    public class ArduinoSketchUploader
    {
        private readonly ArduinoSketchUploaderOptions _options;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Checks the Intel HEX file: every line a record with a right checksum and a known type,
        /// ending with one end-of-file record. Then the stand-in upload, which writes nothing.
        /// </summary>
        public void UploadSketch()
        {
            string[] lines = File.ReadAllLines(_options.FileName);
            bool ended = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0)
                    continue;
                if (ended)
                    throw new InvalidDataException($"Line {i + 1}: data after the end-of-file record.");
                byte[] record = ParseRecord(line, i + 1);
                int type = record[3];
                if (type > 5)
                    throw new InvalidDataException($"Line {i + 1}: unknown record type {type:X2}.");
                ended = type == 1;
            }
            if (!ended)
                throw new InvalidDataException("The file has no end-of-file record.");
        }

        // ':' then hex bytes: count, address (2), type, data (count), checksum. All bytes sum to 0.
        private static byte[] ParseRecord(string line, int number)
        {
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                throw new InvalidDataException($"Line {number}: not an Intel HEX record.");
            var record = new byte[(line.Length - 1) / 2];
            for (int j = 0; j < record.Length; j++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * j, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out record[j]))
                    throw new InvalidDataException($"Line {number}: not hexadecimal.");
            }
            if (record.Length != record[0] + 5)
                throw new InvalidDataException($"Line {number}: the length does not match the byte count.");
            int sum = 0;
            foreach (byte b in record)
                sum += b;
            if ((sum & 0xFF) != 0)
                throw new InvalidDataException($"Line {number}: wrong checksum.");
            return record;
        }
    }
}

namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel
    {
        UnoR3,
    }
}
