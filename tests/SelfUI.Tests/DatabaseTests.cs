/*
 * Checks the database handler against the MySQL database named by the DatabaseConnection setting,
 * and against the device.json copy it saves and loads. Sql runs one statement on a fresh
 * connection and returns its first value; InsertDevice uses it to add a device with fixed
 * settings. The record tests call a handler method and read its row back. The JSON tests save a
 * device built from seeded tables, load it through GetDevice and put the shipped file back. The
 * last test points the internet check at a local listener.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using MySqlConnector;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Models;
using Xunit;

namespace SelfUI.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Both JSON tests keep this file's shipped text. The round-trip test writes it back in
        /// finally because the later test compares the shipped copy.
        /// </summary>
        private static readonly string DevicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Data", "device.json");

        /// <summary>
        /// Each call opens its own connection. A LAST_INSERT_ID is per connection, so it must be
        /// selected in the same call as its INSERT. ExecuteScalar gives the first column of the
        /// first row, or null when there is none.
        /// </summary>
        private static object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = new MySqlConnection(ConfigurationManager.AppSettings["DatabaseConnection"]);
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Name, parameter.Value);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// The round-trip test expects these values back: group MELRIRIX, 50 sheets of paper, Av
        /// 5.6, RASPI light with init pin 9, and KODAK printer with margin 12.
        /// </summary>
        private static int InsertDevice(string name) => Convert.ToInt32(Sql(
            "INSERT INTO devices (device_name, group_type, remain_paper, camera_type, camera_av_f_number, light_type, light_front_pin, light_top_pin, " +
            "light_back_pin, light_init_pin, light_open_front_pwm, light_open_top_pwm, light_open_back_pwm, light_open_init_pwm, light_close_front_pwm, " +
            "light_close_top_pwm, light_close_back_pwm, light_close_init_pwm, printer_type, printer_margin_x) " +
            "VALUES (@name, 'MELRIRIX', 50, 'CANON', '5.6', 'RASPI', 3, 5, 6, 9, 80, 80, 80, 80, 0, 0, 0, 0, 'KODAK', 12); SELECT LAST_INSERT_ID();", ("@name", name)));

        [Fact]
        public void RecordMethods_InsertTheirRows_WithEachArgumentInItsColumn()
        {
            // A random id of 100000 or more keeps rows from earlier runs out of the lookups below.
            // The GUID tag does the same for the call center log, which is found by device_name.
            int deviceId = new Random().Next(100000, int.MaxValue);
            string tag = Guid.NewGuid().ToString();
            var menu = new MenuModel { Name = "Polacard", Type = MENU_TYPES.POLACARD };

            DatabaseHandler.AddMenuUsage(deviceId, "Polacard");
            DatabaseHandler.AddCountryUsage(deviceId, "DE");
            DatabaseHandler.AddCash(deviceId, menu, 50);
            DatabaseHandler.AddCreditCard(deviceId, menu, 100, "4543***1234", "T1", "B1", "A1", "010125", "1200", "R1", "M1", "Q1", "SALE");
            DatabaseHandler.AddCallCenterLog(tag, "Printer error");

            var device = ("@deviceId", (object)deviceId);
            Assert.Equal("Polacard", Sql("SELECT menu_name FROM menu_usages WHERE device_id = @deviceId", device));
            Assert.Equal("DE", Sql("SELECT country_code FROM country_usages WHERE device_id = @deviceId", device));
            // CONCAT_WS joins the columns with |, so one assertion fixes their order and a swapped
            // argument shows as two values trading places. CONCAT_WS skips NULLs, so an empty
            // column would shift the rest.
            Assert.Equal("Polacard|POLACARD|50", Sql("SELECT CONCAT_WS('|', menu_name, menu_type, amount) FROM cash_payments WHERE device_id = @deviceId", device));
            Assert.Equal("POLACARD|100|4543***1234|T1|B1|A1|010125|1200|R1|M1|Q1|SALE", Sql("SELECT CONCAT_WS('|', menu_type, amount, card, terminal_id, batch_no, " +
                "authorization_code, payment_date, payment_time, referance_no, merchant_id, acquirer_id, payment_type) FROM card_payments WHERE device_id = @deviceId", device));
            Assert.Equal("Printer error", Sql("SELECT content FROM call_center_logs WHERE device_name = @tag", ("@tag", tag)));
        }

        [Fact]
        public void UseBarcode_MarksItUsed_UpdatePaper_StoresTheRemainingPaper()
        {
            int barcodeId = Convert.ToInt32(Sql("INSERT INTO barcodes (barcode, is_active) VALUES (@code, 1); SELECT LAST_INSERT_ID();", ("@code", Guid.NewGuid().ToString())));
            int deviceId = InsertDevice("PAPER");

            DatabaseHandler.UseBarcode(barcodeId);
            // The model holds 50 while 321 is passed, so reading 321 back shows the stored value
            // comes from the argument.
            DatabaseHandler.UpdatePaper(new DeviceModel { Id = deviceId, RemainPaper = 50 }, 321);

            Assert.Equal(0, Convert.ToInt32(Sql("SELECT is_active FROM barcodes WHERE id = @id", ("@id", barcodeId))));
            Assert.Equal(321, Convert.ToInt32(Sql("SELECT remain_paper FROM devices WHERE id = @id", ("@id", deviceId))));
        }

        [Fact]
        public void SaveTablesDataAsJson_ThenGetDevice_ReturnsTheDeviceRows()
        {
            string shipped = File.ReadAllText(DevicePath);
            try
            {
                int deviceId = InsertDevice("ROUNDTRIP");
                var device = ("@deviceId", (object)deviceId);
                Sql("INSERT INTO languages (device_id, language_code) VALUES (@deviceId, 'EN'), (@deviceId, 'TR')", device);
                foreach (var (name, type, payment) in new[] { ("Cinedate", "CINEDATE", "POS"), ("Passphoto", "PASSPHOTO", "QR") })
                {
                    // The new menu id comes back as an object and is used as @menuId for that
                    // menu's paper and payment rows.
                    var menu = ("@menuId", Sql("INSERT INTO menus (device_id, name, type, discount) VALUES (@deviceId, @name, @type, 1); SELECT LAST_INSERT_ID();",
                        device, ("@name", name), ("@type", type)));
                    Sql("INSERT INTO papers (menu_id, count, price, default_price) VALUES (@menuId, 2, 150, 200)", menu);
                    Sql("INSERT INTO payments (menu_id, type) VALUES (@menuId, @type)", menu, ("@type", payment));
                }
                // Only the Passphoto menu gets a country, which is why Menus[1] below is expected
                // to hold one.
                Sql("INSERT INTO countries (menu_id, country, country_code, decupe_code) SELECT id, 'Germany', 'DE', 'DE' FROM menus WHERE device_id = @deviceId AND type = 'PASSPHOTO'", device);

                DatabaseHandler.SaveTablesDataAsJson(deviceId);
                DeviceModel loaded = DatabaseHandler.GetDevice();

                Assert.Equal((deviceId, "ROUNDTRIP", GROUP_TYPES.MELRIRIX, 50), (loaded.Id, loaded.DeviceName, loaded.Group, loaded.RemainPaper));
                Assert.Equal("EN,TR", string.Join(",", loaded.Languages.Select(l => l.LanguageCode)));
                Assert.Equal("CINEDATE,PASSPHOTO", string.Join(",", loaded.Menus.Select(m => m.Type)));
                // Every menu was seeded with count 2, price 150, default price 200 and discount 1;
                // the discount loads as true.
                Assert.All(loaded.Menus, m => Assert.Equal((2, 150d, 200d, true), (m.Papers.Single().Count, m.Papers.Single().Price, m.Papers.Single().DefaultPrice, m.Discount)));
                Assert.Equal("POS,QR", string.Join(",", loaded.Menus.Select(m => m.Payments.Single().Type)));
                Assert.Equal("DE", loaded.Menus[1].Countries.Single().CountryCode);
                // InsertDevice sets no AE mode, so AEMode is expected as null.
                Assert.Equal(("5.6", null, LIGHT_TYPES.RASPI, 9, PRINTER_TYPES.KODAK, 12), (loaded.Camera.AvFNumber, loaded.Camera.AEMode, loaded.Light.Type, loaded.Light.InitPin, loaded.Printer.Type, loaded.Printer.MarginX));
            }
            finally
            {
                File.WriteAllText(DevicePath, shipped);
            }
        }

        [Fact]
        public void SaveTablesDataAsJson_UnknownDevice_Throws_AndTheShippedCopyStillLoads()
        {
            string shipped = File.ReadAllText(DevicePath);

            // The id -1 matches no device. The file must keep its shipped text afterwards, so the
            // failure has to come before anything is written.
            Assert.Throws<InvalidOperationException>(() => DatabaseHandler.SaveTablesDataAsJson(-1));

            Assert.Equal(shipped, File.ReadAllText(DevicePath));
            DeviceModel device = DatabaseHandler.GetDevice();
            // 3,0,0,0 is the picture style the camera tests pass as the shipped setting.
            Assert.Equal((1, "SELFUI-01", GROUP_TYPES.VELVALIN, "3,0,0,0"), (device.Id, device.DeviceName, device.Group, device.Camera.PictureStyleMode));
            // A menu's payments are joined with + and menus with commas, so VPOS+CASH is one menu
            // with two payments, among six menus.
            Assert.Equal("CASH,POS,VPOS+CASH,QR,BARCODE,CASH", string.Join(",", device.Menus.Select(m => string.Join("+", m.Payments.Select(p => p.Type)))));
            Assert.Equal("Pasaport", device.Menus.Single(m => m.Type == MENU_TYPES.PASSPHOTO).Documents.Single().Document);
        }

        [Fact]
        public void CheckInternet_FalseWithNothingListening_TrueWhenTheUrlAnswers()
        {
            // Expects nothing to be listening at the InternetCheckUrl address yet.
            Assert.False(DatabaseHandler.CheckInternet());

            var listener = new HttpListener();
            listener.Prefixes.Add(ConfigurationManager.AppSettings["InternetCheckUrl"]);
            listener.Start();
            try
            {
                // Only one BeginGetContext is posted, so one request is answered, with the default
                // 200 status.
                listener.BeginGetContext(result => listener.EndGetContext(result).Response.Close(), null);
                Assert.True(DatabaseHandler.CheckInternet());
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
