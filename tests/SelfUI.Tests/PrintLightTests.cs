/*
 * Checks the printer, light-controller and board handlers against stub hardware, and their failure
 * messages when nothing is present. The DNP printer's presence and count come from an environment
 * variable. The Raspberry controller is a stub HTTP endpoint on a local port, and the Arduino test
 * runs with no board at all. The test that sets the variable clears it in finally, so later tests
 * see no printer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Manager.ArduinoHandlers;
using Manager.DnpHandlers;
using Manager.RaspberryHandlers;
using Stubs.Printers;
using Stubs.Raspberry;
using Xunit;

namespace SelfUI.Tests
{
    public class PrintLightTests
    {
        private const string DnpVariable = "SELFUI_DNP_PRINTER";

        [Fact]
        public void Dnp_CheckReportsCount_PrintTakesCopiesAndKeepsJob()
        {
            string file = Path.GetTempFileName();
            // "40" makes the stub printer present, with Check reporting a count of 40.
            Environment.SetEnvironmentVariable(DnpVariable, "40");
            try
            {
                Assert.Equal(40, DnpHandler.Check().Count);

                DnpResult printed = DnpHandler.Print(file, 2, true);

                Assert.True(printed.Success, printed.Message);
                // Two copies take the count from 40 to 38.
                Assert.Equal(38, DnpHandler.Check().Count);
                // The last job on the stub printer is the one just sent; its file, copy count and
                // cut flag must match Print's arguments.
                PrintJob job = DnpPrinter.Find().Jobs[DnpPrinter.Find().Jobs.Count - 1];
                Assert.Equal((file, 2, true), (job.File, job.Copies, job.Cut));
            }
            finally
            {
                Environment.SetEnvironmentVariable(DnpVariable, null);
                File.Delete(file);
            }
        }

        [Fact]
        public void Dnp_Absent_CheckAndPrintFailWithMessage()
        {
            Environment.SetEnvironmentVariable(DnpVariable, null);

            DnpResult check = DnpHandler.Check();
            DnpResult print = DnpHandler.Print("print.jpg", 1, false);

            Assert.False(check.Success);
            Assert.Equal("DNP yazıcı bulunamadı.", check.Message);
            Assert.False(print.Success);
            Assert.Equal("DNP yazıcı bulunamadı.", print.Message);
        }

        [Fact]
        public void Raspberry_Send_ControllerKeepsLevels()
        {
            // The stub controller serves this address for the block's duration and records the
            // levels it receives.
            using (var controller = new RaspberryLightController("http://127.0.0.1:18081/"))
            {
                // Each tuple pairs a key with a level; Level reads back the level stored for that
                // key.
                RaspberryResult result = RaspberryHandler.Send(new List<Tuple<int, int>> { Tuple.Create(3, 100), Tuple.Create(5, 40) });

                Assert.True(result.Success, result.Message);
                Assert.Equal(100, controller.Level(3));
                Assert.Equal(40, controller.Level(5));
            }
        }

        [Fact]
        public void Raspberry_NoController_Fails()
        {
            // No controller is started here, so the send cannot reach one and the result carries a
            // message with this prefix.
            RaspberryResult result = RaspberryHandler.Send(new List<Tuple<int, int>> { Tuple.Create(3, 0) });

            Assert.False(result.Success);
            Assert.StartsWith("Raspberry Pi'ye ulaşılamadı", result.Message);
        }

        [Fact]
        public void Arduino_NoBoard_SearchFails_LoadHexAndSendNotFound()
        {
            ArduinoResult search = ArduinoHandler.Search();
            ArduinoResult hex = ArduinoHandler.LoadHex();
            ArduinoResult send = ArduinoHandler.Send(new List<Tuple<int, int>> { Tuple.Create(3, 255) });

            Assert.False(search.Success);
            // A failed search leaves Port as an empty string rather than null.
            Assert.Equal("", search.Port);
            Assert.False(hex.Success);
            // LoadHex and Send both fail with the same not-found text when no board was found.
            Assert.Equal("Arduino bulunamadı", hex.Message);
            Assert.False(send.Success);
            Assert.Equal("Arduino bulunamadı", send.Message);
        }
    }
}
