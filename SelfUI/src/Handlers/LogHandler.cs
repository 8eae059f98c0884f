/*
 * Writes each message to NLog at Info level and, when asked, also reports it to a call-center log
 * and a Telegram chat. The Telegram path reads the current device from MainViewModel.Instance and
 * picks a chat id from app settings by device group. It then stores the message through
 * DatabaseHandler and sends an HTML message in the background.
 */
using NLog;
using SelfUI.ViewModel;
using System;
using System.Configuration;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace SelfUI.Handlers
{
    public static class LogHandler
    {
        /// <summary>
        /// GetCurrentClassLogger names this logger after the class, so the NLog rules for that name
        /// decide where every message goes.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public static void Log(string content, bool telegram = false)
        {
            logger.Info(content);
            if (telegram)
                SendTelegram();

            // Kept out of Log's own body, so that plain logging never loads the WPF view model.
            void SendTelegram()
            {
                string groupId = string.Empty;
                // Each listed group reads the same TelegramChatId setting. A group that is not
                // listed leaves groupId empty.
                switch (MainViewModel.Instance.Device.Group)
                {
                    case Enums.GROUP_TYPES.FENMERIX:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                    case Enums.GROUP_TYPES.OBSANOR:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                    case Enums.GROUP_TYPES.VELVALIN:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                    case Enums.GROUP_TYPES.ATTRACTIVE:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                    case Enums.GROUP_TYPES.BELSAVIA:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                    case Enums.GROUP_TYPES.RED:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                    case Enums.GROUP_TYPES.GLOVE:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                    case Enums.GROUP_TYPES.SYLARIO:
                        groupId = ConfigurationManager.AppSettings["TelegramChatId"];
                        break;
                }
                // The text is built before the background send, so the device name, AnyDesk id and
                // time are taken at the moment Log runs. The time uses the current culture's
                // default format.
                string TelegramBotInformationMessage = $"<strong><strong> &#x1F4A5 INFORMATION &#x1F4A5 </strong></strong>\n" +
                    $"<strong>CIHAZ : {MainViewModel.Instance.Device.DeviceName} </strong >\n" +
                    $"<strong>MESAJ: {content} </strong >\n" +
                    $"<strong>ANYDESK: {AnydeskHandler.GetAnydeskId()} </strong >\n" +
                    $"<strong>TARIH : {DateTime.Now.ToString()} </strong >\n\n";
                // This runs synchronously on the caller's thread before the send, and nothing here
                // catches its errors. A failure therefore reaches the caller of Log, and no
                // Telegram message is sent.
                DatabaseHandler.AddCallCenterLog(MainViewModel.Instance.Device.DeviceName, content);
                // Fire-and-forget. Log returns without waiting, and any failure from the send is
                // not seen by the caller. The client is made here, so a bad token fails only the send.
                _ = Task.Run(async () =>
                    {
                        var bot = new TelegramBotClient(ConfigurationManager.AppSettings["TelegramBotToken"]);
                        await bot.SendMessage(chatId: groupId, text: TelegramBotInformationMessage, parseMode: ParseMode.Html);
                    });
            }
        }
    }
}
