// Stand-in for the QR payment service: a small HTTP server on 127.0.0.1 at the port its caller
// gives. POST /payments {"amount":..} creates an unpaid payment, GET /payments/{id} reports it.
// Only the test's own MarkPaid call marks a payment paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Stubs.Payments
{
    public class QRPaymentServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, (double Amount, bool Paid)> _payments = new Dictionary<string, (double, bool)>();

        public string BaseUrl { get; }

        public QRPaymentServer(int port)
        {
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The customer has paid the payment; false when there is no such payment.</summary>
        public bool MarkPaid(string id)
        {
            lock (_payments)
            {
                if (id == null || !_payments.TryGetValue(id, out var payment))
                    return false;
                _payments[id] = (payment.Amount, true);
                return true;
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string method = context.Request.HttpMethod;
            int status = 404;
            string body = "{\"error\":\"not found\"}";

            if (method == "POST" && path.Length == 1 && path[0] == "payments")
            {
                string request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request = reader.ReadToEnd();
                Match amount = Regex.Match(request, "\"amount\"\\s*:\\s*([0-9]+(\\.[0-9]+)?)", RegexOptions.IgnoreCase);
                if (amount.Success && double.Parse(amount.Groups[1].Value, CultureInfo.InvariantCulture) > 0)
                {
                    string id = Guid.NewGuid().ToString("N");
                    lock (_payments)
                        _payments[id] = (double.Parse(amount.Groups[1].Value, CultureInfo.InvariantCulture), false);
                    (status, body) = (201, Describe(id));
                }
                else
                {
                    (status, body) = (400, "{\"error\":\"amount must be a positive number\"}");
                }
            }
            else if (method == "GET" && path.Length == 2 && path[0] == "payments")
            {
                string found = Describe(path[1]);
                if (found != null)
                    (status, body) = (200, found);
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Describe(string id)
        {
            lock (_payments)
            {
                if (!_payments.TryGetValue(id, out var payment))
                    return null;
                return string.Format(CultureInfo.InvariantCulture,
                    "{{\"id\":\"{0}\",\"amount\":{1},\"status\":\"{2}\",\"qrContent\":\"{3}pay/{0}\"}}",
                    id, payment.Amount, payment.Paid ? "PAID" : "PENDING", BaseUrl);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
