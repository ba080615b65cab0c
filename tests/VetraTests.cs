/*
 * Each test starts the service with a port, key, secret and a file of four records created 2, 3,
 * 120 and 4 minutes ago, then calls GetVetraSkalappCSV with a 10-minute window. The CSV test
 * expects records 1, 2 and 4 in that order and no record 3. The signature test expects an error
 * text instead of CSV.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DotNetLibZenbetra.Tests
{
    /// <summary>
    /// GetVetraSkalappCSV against the Vetra Skalapp stand-in (stubs/VetraSkalapp), with records
    /// written here.
    /// </summary>
    public class VetraTests : IDisposable
    {
        private readonly int port = SmtpTestServer.FreePort();
        private readonly Process service;

        public VetraTests()
        {
            string data = Path.Combine(Run.Dir("vetra"), "records.json");
            // The transactions text is appended raw: an empty string leaves the field out, while
            // the others give an empty or a two-item list.
            string Record(int uid, int minutesAgo, string transactions) =>
                $"{{\"uid\": {uid}, \"id\": {uid}, \"client\": {{\"id\": 7, \"name\": \"Klient; s.r.o.\"}}, \"device\": {{\"serial_number\": \"VS-1\", \"name\": \"Váha\"}}, " +
                $"\"material\": \"Písek\", \"weight\": 12, \"price_delivery\": 500, \"created_at\": \"{DateTime.UtcNow.AddMinutes(-minutesAgo):yyyy-MM-ddTHH:mm:ssZ}\"{transactions}}}";
            File.WriteAllText(data, "[" + string.Join(",",
                Record(1, 2, ", \"transactions\": [{\"weight\": 6, \"bank\": 1}, {\"weight\": 7, \"bank\": 2}]"),
                Record(2, 3, ""),
                Record(3, 120, ", \"transactions\": []"),
                Record(4, 4, ", \"transactions\": []")) + "]");
            service = Run.StandIn("VetraSkalappService.exe", $"{port} key1 secret1 \"{data}\"");
        }

        public void Dispose() => service.Kill();

        [Fact]
        public void RecordsCreatedInTheLastMinutesBecomeTheCsv()
        {
            // Split at CRLF, the header, three records and the empty string after the last line
            // break make 5 parts.
            string[] lines = DLL.DotNetLibZenbetra.GetVetraSkalappCSV($"http://127.0.0.1:{port}", "key1", "secret1", 10).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(5, lines.Length);
            Assert.StartsWith("uid;id;client-id;client-name;device_serial_number;device_name;material;", lines[0]);
            Assert.EndsWith(";transactions-is_cancelled;transactions-lat;transactions-lon", lines[0]);
            // The semicolon in the client name becomes a dash, since ; separates columns.
            Assert.StartsWith("\"1\";\"1\";\"7\";\"Klient- s.r.o.\";\"VS-1\";\"Váha\";\"Písek\";", lines[1]);
            // Record 1's transaction values are joined with ; inside one quoted column each, as
            // 6;7 and 1;2, and the missing fields give 0;0.
            Assert.Contains($";\"6;7\";\"1;2\";\"0;0\";\"0;0\";\"0;0\"", lines[1]);
            // A record without transactions, or with an empty list, leaves out the six transaction
            // columns.
            Assert.StartsWith("\"2\";\"2\";", lines[2]);
            Assert.StartsWith("\"4\";\"4\";", lines[3]);
            // The split count minus one counts the "; separators, which must be 36 in each of the
            // rows for records 2 and 4.
            Assert.All(lines.Skip(2).Take(2), line => Assert.Equal(36, line.Split(new[] { "\";" }, StringSplitOptions.None).Length - 1));
            Assert.Equal("", lines[4]);
        }

        [Fact]
        public void AWrongSignatureIsRefused()
        {
            string result = DLL.DotNetLibZenbetra.GetVetraSkalappCSV($"http://127.0.0.1:{port}", "key1", "wrong", 10);
            Assert.DoesNotContain("uid;id;", result);
            // The returned error text equals the whole content of _err_dotnetlib.log.
            Assert.Equal(result, File.ReadAllText("_err_dotnetlib.log"));
        }
    }
}
