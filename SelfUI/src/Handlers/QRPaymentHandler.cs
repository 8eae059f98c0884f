/*
 * Calls a JSON HTTP payment service: CreateAsync posts an amount and CheckAsync fetches one
 * payment by id, both through SendAsync. SendAsync resolves the path against the configured base,
 * reads the body and maps it to a QRPaymentResult carrying id, QR content and a paid flag. HTTP
 * error statuses and exceptions come back as Success false with a Turkish prefix instead of being
 * thrown. All calls share one HttpClient with a 10-second timeout.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SelfUI.Handlers
{
    /// <summary>
    /// Client of the QR payment service at the QRPaymentUrl setting. CreateAsync opens a payment
    /// whose QR the customer scans; CheckAsync reports whether it has been paid.
    /// </summary>
    public static class QRPaymentHandler
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static Task<QRPaymentResult> CreateAsync(double amount)
        {
            // Rounded to two decimals before serializing; 19.999, for example, is sent as
            // {"amount":20.0}.
            string json = JsonConvert.SerializeObject(new { amount = Math.Round(amount, 2) });
            return SendAsync(HttpMethod.Post, "payments", new StringContent(json, Encoding.UTF8, "application/json"),
                "QR ödeme oluşturulamadı");
        }

        public static Task<QRPaymentResult> CheckAsync(string paymentId)
        {
            // The id is escaped as a single path segment, and a null id becomes an empty segment,
            // so that request goes to payments/ and the service decides the answer.
            return SendAsync(HttpMethod.Get, "payments/" + Uri.EscapeDataString(paymentId ?? ""), null,
                "QR ödeme durumu alınamadı");
        }

        private static async Task<QRPaymentResult> SendAsync(HttpMethod method, string path, HttpContent content, string failure)
        {
            try
            {
                // Resolution follows URI rules: with a base ending in /api/ the request goes to
                // /api/payments, but without the trailing slash the base's last segment is
                // replaced. A missing setting makes the Uri constructor throw, which the catch
                // reports.
                Uri url = new Uri(new Uri(ConfigurationManager.AppSettings["QRPaymentUrl"]), path);
                using (var request = new HttpRequestMessage(method, url) { Content = content })
                using (HttpResponseMessage response = await Client.SendAsync(request))
                {
                    // The body is read before the status check so that an error response's text
                    // can go into Message.
                    string body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        return new QRPaymentResult { Success = false, Message = $"{failure}: {(int)response.StatusCode} {body}" };

                    // Json.NET matches property names case-insensitively, so id, status and
                    // qrContent fill these properties. An empty or null body yields null, and the
                    // dereference below then throws into the catch.
                    QRPayment payment = JsonConvert.DeserializeObject<QRPayment>(body);
                    // Any status other than PAID, compared ignoring case, leaves IsPaid false, so
                    // a pending or unknown status reads as unpaid.
                    return new QRPaymentResult
                    {
                        Success = true,
                        Message = "",
                        Id = payment.Id,
                        QRContent = payment.QrContent,
                        IsPaid = string.Equals(payment.Status, "PAID", StringComparison.OrdinalIgnoreCase)
                    };
                }
            }
            catch (Exception ex)
            {
                // A timeout also ends up here: HttpClient cancels after 10 seconds, and the
                // message of that cancellation exception is reported.
                return new QRPaymentResult { Success = false, Message = $"{failure}: {ex.Message}" };
            }
        }

        private class QRPayment
        {
            public string Id { get; set; }
            public string Status { get; set; }
            public string QrContent { get; set; }
        }
    }

    /// <summary>
    /// On failure Id and QRContent stay null and IsPaid false, so check Success first.
    /// </summary>
    public class QRPaymentResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Id { get; set; }
        public string QRContent { get; set; }
        public bool IsPaid { get; set; }
    }
}
