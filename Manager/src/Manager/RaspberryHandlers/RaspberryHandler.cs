using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Manager.RaspberryHandlers
{
    public static class RaspberryHandler
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// Posts each (pin, percent) pair to the Pi's light controller at the RaspberryUrl setting,
        /// form-encoded as pin=percent.
        /// </summary>
        public static RaspberryResult Send(List<Tuple<int, int>> pins)
        {
            try
            {
                string url = ConfigurationManager.AppSettings["RaspberryUrl"];
                var content = new FormUrlEncodedContent(pins.Select(p =>
                    new KeyValuePair<string, string>(p.Item1.ToString(), p.Item2.ToString())));

                // Run off the caller's thread, so a UI caller cannot deadlock on the wait.
                using (HttpResponseMessage response = Task.Run(() => Client.PostAsync(url, content)).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                        return new RaspberryResult { Success = false, Message = $"Raspberry Pi ışık hatası: {(int)response.StatusCode} {response.ReasonPhrase}" };
                }
                return new RaspberryResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new RaspberryResult { Success = false, Message = $"Raspberry Pi'ye ulaşılamadı: {ex.GetBaseException().Message}" };
            }
        }
    }

    public class RaspberryResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
