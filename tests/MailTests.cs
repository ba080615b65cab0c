/*
 * Sends mail through SendMail, and once through the command-line client, to a local SMTP server.
 * Each test then checks the JSON the server stores for each message: headers, recipients, TLS
 * version, login, delivery options and attachments. Each test starts its own server in the mode it
 * needs, and Send fills in every SendMail argument the test does not vary. The assembly-level
 * attribute turns off parallel running for every test class in this assembly. The classes rely on
 * that because they share static settings, ports and _err_dotnetlib.log.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotNetLibZenbetra.Tests
{
    /// <summary>
    /// SendMail against a real SMTP server on this machine, on each path that enableSSL picks.
    /// </summary>
    public class MailTests
    {
        private static string Send(SmtpTestServer server, int enableSSL, string user = "", string password = "", string to = "to@example.com",
                                   string from = "from@example.com", bool testLog = false, string files = "", string folder = "", string zipPassword = "",
                                   bool delivery = false, int port = 0)
        {
            // A positive port overrides the server's own, which lets a test aim at a free port
            // nothing listens on; 0 keeps server.Port.
            return DLL.DotNetLibZenbetra.SendMail(testLog, "localhost", port > 0 ? port : server.Port, false, enableSSL, user, password, from, "Odesílatel", "",
                                                  to, "", "", "Předmět", "Tělo", files, folder, zipPassword, delivery, false, 5000);
        }

        [Fact]
        public void ClientSendsOverPlainSmtp()
        {
            using (var server = new SmtpTestServer("plain"))
            {
                string output = Run.Client($"-mail localhost {server.Port} false 0 \"\" \"\" from@example.com \"Jan Žlutý\" reply@example.com \"to@example.com;; to2@example.com; \" cc@example.com bcc@example.com \"Předmět: řeřicha\" \"Tělo zprávy: úžasné ěščřžýáíé\" \"\" \"\" \"\" false true");
                Assert.Equal("OK", output.Trim());
                var message = server.Single();
                var headers = message["headers"];
                Assert.Equal("Jan Žlutý <from@example.com>", (string)headers["From"]);
                Assert.Equal("reply@example.com", (string)headers["Reply-To"]);
                // The To value, with an empty entry and space-padded ones, must become exactly
                // these two addresses.
                Assert.Equal("to@example.com, to2@example.com", (string)headers["To"]);
                Assert.Equal("cc@example.com", (string)headers["Cc"]);
                Assert.Null(headers["Bcc"]);
                Assert.Equal(new[] { "to@example.com", "to2@example.com", "cc@example.com", "bcc@example.com" }, message["rcpt_tos"].Select(t => (string)t));
                Assert.Equal("Předmět: řeřicha", (string)headers["Subject"]);
                Assert.Equal("Tělo zprávy: úžasné ěščřžýáíé", ((string)message["body"]).Trim());
                Assert.Equal("from@example.com", (string)headers["Disposition-Notification-To"]);
                // No TLS field means the session stayed plain.
                Assert.Null((string)message["tls"]);
            }
        }

        [Fact]
        public void StartTlsSendsThroughSmtpClientWithLogin()
        {
            using (var server = new SmtpTestServer("starttls", "user", "secret"))
            {
                // enableSSL 1 on an ordinary port takes the STARTTLS path, so the message shows
                // TLS and the login user.
                Assert.Equal("OK", Send(server, 1, "user", "secret"));
                var message = server.Single();
                Assert.NotNull((string)message["tls"]);
                Assert.Equal("user", (string)message["user"]);
            }
        }

        [Fact]
        public void ImplicitTlsLogsInAndAsksForDeliveryNotification()
        {
            using (var server = new SmtpTestServer("smtps", "user", "secret"))
            {
                // enableSSL 2 connects with TLS from the start; delivery: true must show up as
                // NOTIFY=SUCCESS,FAILURE,DELAY on the recipient.
                Assert.Equal("OK", Send(server, 2, "user", "secret", delivery: true));
                var message = server.Single();
                Assert.Equal("TLSv1.2", (string)message["tls"]);
                Assert.Equal("user", (string)message["user"]);
                Assert.Equal("NOTIFY=SUCCESS,FAILURE,DELAY", (string)message["rcpt_options"].Single());
                Assert.Equal("Tělo", ((string)message["body"]).Trim());
            }
        }

        [Fact]
        public void SslOnPort465TakesTheImplicitTlsPath()
        {
            using (var server = new SmtpTestServer("smtps", port: 465))
            {
                // enableSSL is only 1 here, yet port 465 alone leads to implicit TLS, as the
                // TLSv1.2 field shows.
                Assert.Equal("OK", Send(server, 1, delivery: true));
                var message = server.Single();
                Assert.Equal("TLSv1.2", (string)message["tls"]);
                Assert.Equal("NOTIFY=SUCCESS,FAILURE,DELAY", (string)message["rcpt_options"].Single());
            }
        }

        [Fact]
        public void AttachesFilesAndTheZippedFolderThenDeletesTheZip()
        {
            string dir = Run.Dir("attach");
            string file = Path.Combine(dir, "příloha 1.txt");
            File.WriteAllText(file, "obsah");
            string folder = Path.Combine(dir, "Objednavky");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "zip content");
            // The log is deleted first so the content read below comes from this send only.
            File.Delete("_err_dotnetlib.log");
            using (var server = new SmtpTestServer("plain"))
            {
                // testLog writes _err_dotnetlib.log; the folder is zipped with the password heslo
                // and sent as the second attachment.
                Assert.Equal("OK", Send(server, 0, testLog: true, files: file, folder: folder, zipPassword: "heslo"));
                var attachments = server.Single()["attachments"].ToList();
                Assert.Equal(2, attachments.Count);
                Assert.Equal("příloha 1.txt", (string)attachments[0]["name"]);
                Assert.All(attachments, a => Assert.Equal("application/octet-stream", (string)a["type"]));
                Assert.StartsWith("Objednavky_", (string)attachments[1]["name"]);
                // The zip is rebuilt from the attachment's base64 data, and a.txt is opened with
                // the same password.
                using (var zip = ZipFile.Read(new MemoryStream(Convert.FromBase64String((string)attachments[1]["data"]))))
                using (var content = new MemoryStream())
                {
                    zip["a.txt"].ExtractWithPassword(content, "heslo");
                    Assert.Equal("zip content", System.Text.Encoding.UTF8.GetString(content.ToArray()));
                }
                Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "Objednavky_*.zip"));
                string log = File.ReadAllText("_err_dotnetlib.log");
                // The log names the folder in quotes but never the zip password.
                Assert.Contains("\"" + folder + "\"", log);
                Assert.DoesNotContain("heslo", log);
            }
        }

        [Fact]
        public void ErrorsComeBackAsText()
        {
            using (var plain = new SmtpTestServer("plain"))
            using (var smtps = new SmtpTestServer("smtps", "user", "secret"))
            {
                // Each failure comes back as text, not an exception: a refused recipient (550), a
                // wrong password (535), a port with no listener, and a sender that is not a valid
                // address.
                Assert.Contains("550 5.1.1 Recipient refused", Send(smtps, 2, "user", "secret", to: "x@refused.example.com"));
                Assert.Contains("535", Send(smtps, 2, "user", "wrong"));
                Assert.Contains("Connection refused", Send(plain, 0, port: SmtpTestServer.FreePort()));
                Assert.Contains("not in the form required for an e-mail address", Send(plain, 0, from: "not an address"));
                Assert.Empty(plain.Messages());
                Assert.Empty(smtps.Messages());
            }
        }
    }
}
