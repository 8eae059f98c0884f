// Stand-in for the Raspberry Pi light controller: an HTTP server on this machine that takes a
// form-encoded POST of pin=level pairs and keeps the last level of each pin. It is up only while
// a caller (a test) holds it open at the address the RaspberryUrl setting names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs.Raspberry
{
    public class RaspberryLightController : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<int, int> _levels = new Dictionary<int, int>();

        /// <param name="prefix">For example http://127.0.0.1:18081/</param>
        public RaspberryLightController(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The last level posted for the pin, or null when none was.</summary>
        public int? Level(int pin)
        {
            lock (_levels)
                return _levels.TryGetValue(pin, out int level) ? level : (int?)null;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                context.Response.StatusCode = Apply(context.Request) ? 200 : 400;
                context.Response.Close();
            }
        }

        private bool Apply(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST")
                return false;

            string body;
            using (var reader = new StreamReader(request.InputStream))
                body = reader.ReadToEnd();

            var posted = new Dictionary<int, int>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                if (parts.Length != 2 || !int.TryParse(parts[0], out int pin) || !int.TryParse(parts[1], out int level))
                    return false;
                posted[pin] = level;
            }

            lock (_levels)
                foreach (var item in posted)
                    _levels[item.Key] = item.Value;
            return true;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
