// Stand-in for Solid.Arduino and ArduinoUploader. Declarations only until the "Print and light"
// issue.
using System;

namespace Solid.Arduino
{
    public interface ISerialConnection : IDisposable
    {
        string PortName { get; }
        void Open();
        void Close();
    }

    public class EnhancedSerialConnection
    {
        public static ISerialConnection Find() => throw new NotImplementedException("Print and light");
    }

    public class ArduinoSession : IDisposable
    {
        public ArduinoSession(ISerialConnection connection) => throw new NotImplementedException("Print and light");
        public void SetDigitalPinMode(int pinNumber, Solid.Arduino.Firmata.PinMode mode) => throw new NotImplementedException("Print and light");
        public void SetDigitalPin(int pinNumber, int level) => throw new NotImplementedException("Print and light");
        public void Dispose() { }
    }
}

namespace Solid.Arduino.Firmata
{
    public enum PinMode
    {
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        PwmOutput,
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
        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options) => throw new NotImplementedException("Print and light");
        public void UploadSketch() => throw new NotImplementedException("Print and light");
    }
}

namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel
    {
        UnoR3,
    }
}
