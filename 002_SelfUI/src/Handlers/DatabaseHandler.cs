using System;
using SelfUI.Models;

namespace SelfUI.Handlers
{
    public static class DatabaseHandler
    {
        public static bool CheckInternet() => throw new NotImplementedException("Database");
        public static DeviceModel GetDevice() => throw new NotImplementedException("Database");
        public static void SaveTablesDataAsJson(int deviceId) => throw new NotImplementedException("Database");
        public static void UpdatePaper(DeviceModel device, int remainPaper) => throw new NotImplementedException("Database");
        public static void UseBarcode(int barcodeId) => throw new NotImplementedException("Database");
        public static void AddMenuUsage(int deviceId, string menuName) => throw new NotImplementedException("Database");
        public static void AddCountryUsage(int deviceId, string countryCode) => throw new NotImplementedException("Database");
        public static void AddCash(int deviceId, MenuModel menu, int amount) => throw new NotImplementedException("Database");
        public static void AddCreditCard(int deviceId, MenuModel menu, int amount, string card, string terminalId, string batchNo, string authorizationCode, string date, string time, string referanceNo, string merchantId, string acquirerId, string paymentType) => throw new NotImplementedException("Database");
        public static void AddCallCenterLog(string deviceName, string content) => throw new NotImplementedException("Database");
    }
}
