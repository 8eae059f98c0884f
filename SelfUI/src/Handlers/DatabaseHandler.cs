/*
 * Reads one device's configuration from MariaDB through MySqlConnector into device.json, which
 * GetDevice later deserializes. Sales and usage records are written straight to the database.
 * SaveTablesDataAsJson builds one DeviceModel over a single connection: the device row first, then
 * its languages and menus, then the menus' papers, payments, countries and documents. Each record
 * method opens its own connection through Execute, which logs failures rather than throwing, while
 * the rebuild and GetDevice let errors propagate to the caller. The connection string and the
 * internet probe address come from appSettings.
 */
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SelfUI.Enums;
using SelfUI.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;

namespace SelfUI.Handlers
{
    /// <summary>
    /// MariaDB access. The device's tables are kept as a JSON copy beside the program, so the
    /// kiosk starts without a database; the sales and usage records go to the database directly.
    /// </summary>
    public static class DatabaseHandler
    {
        // The program's folder (also under a test runner that shadow-copies the assembly).
        private static string DevicePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Data", "device.json");

        [LogAspect]
        public static bool CheckInternet()
        {
            try
            {
                // Only status 200 counts as online. GetResponse throws on error statuses, on a
                // timeout and on a missing setting, and the catch turns each of those into false.
                var request = WebRequest.Create(ConfigurationManager.AppSettings["InternetCheckUrl"]);
                // The timeout is in milliseconds, so the probe gives up after 3 seconds.
                request.Timeout = 3000;
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [LogAspect]
        public static DeviceModel GetDevice()
        {
            // Throws when device.json is missing or malformed, with no fallback to the database.
            // Json.NET reads the enum names written by the rebuild back without a converter.
            return JsonConvert.DeserializeObject<DeviceModel>(File.ReadAllText(DevicePath));
        }

        /// <summary>
        /// Rebuilds the JSON copy from the database rows of the device. The file is written only
        /// after every row has been read, so a failed read leaves the old copy in place.
        /// </summary>
        [LogAspect]
        public static void SaveTablesDataAsJson(int deviceId)
        {
            // Set inside the row callback, so it stays null when no devices row has this id.
            DeviceModel device = null;
            // Maps database menu ids to their models, so rows from papers, payments, countries and
            // documents can be attached through their menu_id.
            var menus = new Dictionary<int, MenuModel>();
            // One connection serves every query. MySQL allows only one open reader per connection,
            // and Read disposes each reader before the next command runs.
            using (var connection = Open())
            {
                // GetInt32, GetString and GetBoolean throw on NULL, so these columns must be
                // filled. Only the camera settings go through Text, which maps NULL to null. Parse
                // throws on an unknown enum name. Either error aborts the rebuild before the file
                // is written.
                Read(connection, "SELECT * FROM devices WHERE id = @deviceId", deviceId, r => device = new DeviceModel
                {
                    Id = r.GetInt32("id"),
                    DeviceName = r.GetString("device_name"),
                    Group = Parse<GROUP_TYPES>(r.GetString("group_type")),
                    RemainPaper = r.GetInt32("remain_paper"),
                    Camera = new CameraModel
                    {
                        Type = Parse<CAMERA_TYPES>(r.GetString("camera_type")),
                        AEMode = Text(r, "camera_ae_mode"),
                        AvFNumber = Text(r, "camera_av_f_number"),
                        IsoMode = Text(r, "camera_iso_mode"),
                        WhiteBalanceMode = Text(r, "camera_white_balance_mode"),
                        ExposureCompMode = Text(r, "camera_exposure_comp_mode"),
                        ImageQualityMode = Text(r, "camera_image_quality_mode"),
                        PictureStyleMode = Text(r, "camera_picture_style_mode"),
                    },
                    Light = new LightModel
                    {
                        Type = Parse<LIGHT_TYPES>(r.GetString("light_type")),
                        FrontPin = r.GetInt32("light_front_pin"),
                        TopPin = r.GetInt32("light_top_pin"),
                        BackPin = r.GetInt32("light_back_pin"),
                        InitPin = r.GetInt32("light_init_pin"),
                        OpenFrontPwm = r.GetInt32("light_open_front_pwm"),
                        OpenTopPwm = r.GetInt32("light_open_top_pwm"),
                        OpenBackPwm = r.GetInt32("light_open_back_pwm"),
                        OpenInitPwm = r.GetInt32("light_open_init_pwm"),
                        CloseFrontPwm = r.GetInt32("light_close_front_pwm"),
                        CloseTopPwm = r.GetInt32("light_close_top_pwm"),
                        CloseBackPwm = r.GetInt32("light_close_back_pwm"),
                        CloseInitPwm = r.GetInt32("light_close_init_pwm"),
                    },
                    Printer = new PrinterModel
                    {
                        Type = Parse<PRINTER_TYPES>(r.GetString("printer_type")),
                        MarginX = r.GetInt32("printer_margin_x"),
                        MarginY = r.GetInt32("printer_margin_y"),
                    },
                });
                // Checked before the child queries, because their callbacks add to device's lists
                // and would otherwise throw a NullReferenceException.
                if (device == null)
                    throw new InvalidOperationException($"Device {deviceId} was not found in the database.");

                Read(connection, "SELECT language_code FROM languages WHERE device_id = @deviceId ORDER BY id", deviceId,
                    r => device.Languages.Add(new LanguageModel { LanguageCode = r.GetString("language_code") }));
                // ORDER BY id fixes list order in the JSON; for menus, that order decides where
                // DeviceModel.CurrentMenus splits pages at forward navigation tiles.
                Read(connection, "SELECT * FROM menus WHERE device_id = @deviceId ORDER BY id", deviceId, r =>
                {
                    var menu = new MenuModel
                    {
                        Name = r.GetString("name"),
                        Type = Parse<MENU_TYPES>(r.GetString("type")),
                        Discount = r.GetBoolean("discount"),
                        IsNavigation = r.GetBoolean("is_navigation"),
                        IsFoward = r.GetBoolean("is_foward"),
                    };
                    // Dictionary.Add throws on a repeated id, so a duplicated menu row aborts the
                    // rebuild.
                    menus.Add(r.GetInt32("id"), menu);
                    device.Menus.Add(menu);
                });

                // Example: "SELECT x.* FROM papers" + byMenu reads papers x JOIN menus m ON m.id =
                // x.menu_id WHERE m.device_id = @deviceId ORDER BY x.id. Each child row therefore
                // belongs to a menu of this device, and the menus lookups below find their key as
                // long as the menus table does not change between queries.
                const string byMenu = " x JOIN menus m ON m.id = x.menu_id WHERE m.device_id = @deviceId ORDER BY x.id";
                // x.* keeps only the child table's columns, so names such as id or type come from
                // papers or payments and never clash with the joined menus columns.
                Read(connection, "SELECT x.* FROM papers" + byMenu, deviceId, r => menus[r.GetInt32("menu_id")].Papers.Add(new PaperModel
                {
                    Count = r.GetInt32("count"),
                    Price = r.GetDouble("price"),
                    DefaultPrice = r.GetDouble("default_price"),
                }));
                Read(connection, "SELECT x.* FROM payments" + byMenu, deviceId,
                    r => menus[r.GetInt32("menu_id")].Payments.Add(new PaymentModel { Type = Parse<PAYMENT_TYPES>(r.GetString("type")) }));
                Read(connection, "SELECT x.* FROM countries" + byMenu, deviceId, r => menus[r.GetInt32("menu_id")].Countries.Add(new CountryModel
                {
                    Country = r.GetString("country"),
                    CountryCode = r.GetString("country_code"),
                    DecupeCode = r.GetString("decupe_code"),
                }));
                Read(connection, "SELECT x.* FROM documents" + byMenu, deviceId,
                    r => menus[r.GetInt32("menu_id")].Documents.Add(new DocumentModel { Document = r.GetString("document") }));
            }

            // Enums are written as names and null properties are left out, so unset camera
            // settings are absent from device.json and read back as null.
            var settings = new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };
            settings.Converters.Add(new StringEnumConverter());
            // The target folder Resources\Data must already exist under the program folder,
            // because WriteAllText does not create directories.
            File.WriteAllText(DevicePath, JsonConvert.SerializeObject(device, settings));
        }

        [LogAspect]
        public static void UpdatePaper(DeviceModel device, int remainPaper)
        {
            // Stores remainPaper as given rather than subtracting, so the caller computes the new
            // count.
            Execute("UpdatePaper", "UPDATE devices SET remain_paper = @remainPaper WHERE id = @deviceId",
                ("@remainPaper", remainPaper), ("@deviceId", device.Id));
        }

        /// <summary>
        /// Marks the barcode used: is_active 1 is unused, 0 used (as BarcodeModel.IsActive).
        /// </summary>
        [LogAspect]
        public static void UseBarcode(int barcodeId)
        {
            // Repeating the call leaves is_active at 0, so a second use of the same id changes
            // nothing.
            Execute("UseBarcode", "UPDATE barcodes SET is_active = 0 WHERE id = @barcodeId", ("@barcodeId", barcodeId));
        }

        [LogAspect]
        public static void AddMenuUsage(int deviceId, string menuName)
        {
            // Every call inserts a new row, so calling it twice records the usage twice.
            Execute("AddMenuUsage", "INSERT INTO menu_usages (device_id, menu_name) VALUES (@deviceId, @menuName)",
                ("@deviceId", deviceId), ("@menuName", menuName));
        }

        [LogAspect]
        public static void AddCountryUsage(int deviceId, string countryCode)
        {
            Execute("AddCountryUsage", "INSERT INTO country_usages (device_id, country_code) VALUES (@deviceId, @countryCode)",
                ("@deviceId", deviceId), ("@countryCode", countryCode));
        }

        [LogAspect]
        public static void AddCash(int deviceId, MenuModel menu, int amount)
        {
            // menu.Type is stored as its enum name, for example the text of the member rather than
            // its number.
            Execute("AddCash", "INSERT INTO cash_payments (device_id, menu_name, menu_type, amount) VALUES (@deviceId, @menuName, @menuType, @amount)",
                ("@deviceId", deviceId), ("@menuName", menu.Name), ("@menuType", menu.Type.ToString()), ("@amount", amount));
        }

        [LogAspect]
        public static void AddCreditCard(int deviceId, MenuModel menu, int amount, string card, string terminalId, string batchNo, string authorizationCode, string date, string time, string referanceNo, string merchantId, string acquirerId, string paymentType)
        {
            // Every card field is stored exactly as the string given; date and time are not
            // parsed, so their format is whatever the caller passes.
            Execute("AddCreditCard", "INSERT INTO card_payments (device_id, menu_name, menu_type, amount, card, terminal_id, batch_no, authorization_code, payment_date, payment_time, referance_no, merchant_id, acquirer_id, payment_type) " +
                "VALUES (@deviceId, @menuName, @menuType, @amount, @card, @terminalId, @batchNo, @authorizationCode, @date, @time, @referanceNo, @merchantId, @acquirerId, @paymentType)",
                ("@deviceId", deviceId), ("@menuName", menu.Name), ("@menuType", menu.Type.ToString()), ("@amount", amount), ("@card", card),
                ("@terminalId", terminalId), ("@batchNo", batchNo), ("@authorizationCode", authorizationCode), ("@date", date), ("@time", time),
                ("@referanceNo", referanceNo), ("@merchantId", merchantId), ("@acquirerId", acquirerId), ("@paymentType", paymentType));
        }

        [LogAspect]
        public static void AddCallCenterLog(string deviceName, string content)
        {
            Execute("AddCallCenterLog", "INSERT INTO call_center_logs (device_name, content) VALUES (@deviceName, @content)",
                ("@deviceName", deviceName), ("@content", content));
        }

        private static MySqlConnection Open()
        {
            // A new connection object per call; MySqlConnector pools connections with the same
            // connection string by default, so repeated opens reuse physical connections.
            var connection = new MySqlConnection(ConfigurationManager.AppSettings["DatabaseConnection"]);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs one record statement. A failure is only logged: the callers go on with the sale
        /// (a cash note is counted even when its record cannot be written).
        /// </summary>
        private static void Execute(string name, string sql, params (string Name, object Value)[] parameters)
        {
            try
            {
                using (var connection = Open())
                using (var command = new MySqlCommand(sql, connection))
                {
                    // Values travel as bound parameters, so a menu name or card field containing a
                    // quote needs no escaping.
                    foreach (var parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"An error occurred in {name}: {ex.Message}");
            }
        }

        private static void Read(MySqlConnection connection, string sql, int deviceId, Action<MySqlDataReader> row)
        {
            using (var command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@deviceId", deviceId);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        row(reader);
                }
            }
        }

        /// <summary>
        /// Case-sensitive Enum.Parse: "DNP" maps to PRINTER_TYPES.DNP, while "dnp" or an unknown
        /// name throws. A numeric string such as "1" is accepted and maps to the member with that
        /// value.
        /// </summary>
        private static T Parse<T>(string name) => (T)Enum.Parse(typeof(T), name);

        /// <summary>
        /// Returns null for SQL NULL where GetString would throw; only the optional camera settings
        /// use it.
        /// </summary>
        private static string Text(MySqlDataReader reader, string column) => reader.IsDBNull(reader.GetOrdinal(column)) ? null : reader.GetString(column);
    }
}
