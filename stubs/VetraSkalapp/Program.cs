// STAND-IN for the Vetra Skalapp API, which can't be had here. A small working replacement: it
// listens on http://127.0.0.1:PORT/, checks X-ID and the request's signature (X-AUTHORIZATION,
// Base64 HMAC-SHA256 of "GET\n<path and query>\n<X-AUTHORIZATION-TIMESTAMP>") against its own key
// and secret, refuses a wrong one with 401, and answers GET /api/record/?created_at_from=... with
// the records of its data file created since then, as {pages, records}.
//
// usage: VetraSkalappService.exe PORT KEY SECRET [records.json]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VetraSkalappService
{
    class Program
    {
        static void Main(string[] args)
        {
            string key = args[1], secret = args[2];
            string dataFile = args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "records.json");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("ready");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string expected = Convert.ToBase64String(new HMACSHA256(Encoding.ASCII.GetBytes(secret)).ComputeHash(
                    Encoding.ASCII.GetBytes("GET\n" + request.RawUrl + "\n" + request.Headers["X-AUTHORIZATION-TIMESTAMP"])));
                string answer;
                if (request.Headers["X-ID"] != key || request.Headers["X-AUTHORIZATION"] != expected)
                {
                    context.Response.StatusCode = 401;
                    answer = "{\"detail\": \"Invalid signature.\"}";
                }
                else if (request.Url.AbsolutePath != "/api/record/" || !DateTime.TryParse(request.QueryString["created_at_from"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime from))
                {
                    context.Response.StatusCode = 404;
                    answer = "{\"detail\": \"Not found.\"}";
                }
                else
                {
                    JArray records = new JArray(JArray.Parse(File.ReadAllText(dataFile))
                        .Where(r => r.Value<DateTime>("created_at").ToUniversalTime() >= from));
                    answer = new JObject { ["pages"] = 1, ["records"] = records }.ToString(Formatting.None);
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
