/*
 * Finds the serial port of an Arduino, uploads StandardFirmata to it and switches its pins over
 * Firmata. Search must run first: it stores the port name in ArduinoPort, which LoadHex needs, and
 * keeps the probed connection in _connection, which Send reopens on each call. Every method
 * catches its exceptions and reports the outcome as an ArduinoResult with a message instead of
 * throwing.
 */
using ArduinoUploader;
using ArduinoUploader.Hardware;
using SelfUI.Handlers;
using Solid.Arduino;
using Solid.Arduino.Firmata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;

namespace Manager.ArduinoHandlers
{
    public static class ArduinoHandler
    {
        public static string ArduinoPort { get; set; } = string.Empty;
        /// <summary>
        /// Set by the Firmata probe in Search and closed there; Send opens and closes it again on
        /// each call.
        /// </summary>
        private static ISerialConnection _connection = null;

        [LogAspect]
        public static ArduinoResult Search()
        {
            const int maxAttempts = 3;
            int attempt = 0;

            // A null from the probe and an exception each count as one attempt; after three failed
            // attempts the search falls back to WMI.
            while (attempt < maxAttempts)
            {
                try
                {
                    _connection = EnhancedSerialConnection.Find();

                    if (_connection == null)
                    {
                        attempt++;
                        if (attempt < maxAttempts)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }

                    var portName = _connection.PortName;
                    ArduinoPort = portName;
                    // The probe's connection is closed as soon as the port name is read, so the
                    // port is free for LoadHex to upload a sketch.
                    _connection.Close();
                    return new ArduinoResult { Success = true, Message = "", Port = portName };
                }
                catch (Exception)
                {
                    attempt++;
                    if (attempt >= maxAttempts)
                    {
                        break;
                    }
                }
            }

            try
            {
                // The WMI fallback sets only ArduinoPort and creates no connection, so Send works
                // only with a connection left from a successful probe.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (var device in searcher.Get())
                    {
                        var name = device["Name"]?.ToString();
                        var deviceId = device["DeviceID"]?.ToString();

                        if (!string.IsNullOrEmpty(name) && name.Contains("CH340"))
                        {
                            // Takes the text after the last '(COM' and trims the parentheses, e.g.
                            // 'USB-SERIAL CH340 (COM5)' gives 'COM5)' and then 'COM5'.
                            var comPort = name.Substring(name.LastIndexOf("(COM") + 1).Trim('(', ')');
                            ArduinoPort = comPort;
                            return new ArduinoResult { Success = true, Message = "CH340 cihazı bulundu.", Port = comPort };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = $"WMI hatası: {ex.Message}", Port = string.Empty };
            }

            return new ArduinoResult { Success = false, Message = "Arduino bulunamadı.", Port = string.Empty };
        }

        [LogAspect]
        public static ArduinoResult LoadHex()
        {
            try
            {
                if (string.IsNullOrEmpty(ArduinoPort))
                    return new ArduinoResult { Success = false, Message = "Arduino bulunamadı", Port = "" };

                // The hex file is expected in the folder of the running assembly, and the upload
                // targets an Uno R3 board on ArduinoPort.
                var pathToHexFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "StandardFirmata.ino.hex");
                var uploader = new ArduinoSketchUploader(
                new ArduinoSketchUploaderOptions
                {
                    FileName = pathToHexFile,
                    PortName = ArduinoPort,
                    ArduinoModel = ArduinoModel.UnoR3
                });
                uploader.UploadSketch();
                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = $"Arduino Hex yükleme sırasında bir hata oluştu: {ex.Message}" };
            }
        }

        [LogAspect]
        public static ArduinoResult Send(List<Tuple<int, int>> pins)
        {
            try
            {
                // Without a connection from the Firmata probe no pin can be switched.
                if (_connection == null)
                    return new ArduinoResult { Success = false, Message = "Arduino bulunamadı" };

                _connection.Open();
                using (ArduinoSession session = new ArduinoSession(_connection))
                {
                    // Every pin mode is set before any value is written. Each tuple is (pin
                    // number, value), e.g. (9, 128) sets pin 9 to PWM output and then writes 128.
                    foreach (var pin in pins)
                        session.SetDigitalPinMode(pin.Item1, PinMode.PwmOutput);

                    foreach (var pin in pins)
                        session.SetDigitalPin(pin.Item1, pin.Item2);
                }
                _connection.Close();
                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = $"Arduino Hata: {ex.Message}" };
            }
        }
    }

    /// <summary>
    /// Port is filled only by Search; the early return in LoadHex sets it empty, otherwise LoadHex
    /// and Send leave it null.
    /// </summary>
    public class ArduinoResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public string Port { get; set; }
    }
}
