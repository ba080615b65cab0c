/*
 * Sends a MailMessage over SMTP on a connection that is TLS-encrypted from its first byte. Send
 * collects the envelope recipients and NOTIFY parameter, then has SerializeMessage build the
 * message bytes through SmtpClient's pickup-directory mode and StripEnvelopeHeaders remove its
 * envelope lines. Only then does it open the TCP connection with a timeout and complete a TLS 1.2
 * handshake whose certificate must pass ValidateServerCertificate. Dialogue runs greeting, EHLO,
 * optional AUTH, MAIL FROM, RCPT TO, DATA and QUIT through a Session that reads multi-line
 * replies. Network and TLS failures reach the caller as InvalidOperationException or
 * TimeoutException with the host and port in the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DotNetMailer
{
    // Odesila postu pres SMTP s implicitnim TLS (SMTPS): spojeni je od zacatku
    // sifrovane protokolem TLS 1.2, prikaz STARTTLS se nepouziva.
    internal static class SmtpImplicitTlsSender
    {
        /// <summary>
        /// The caller's mail object is changed: its DeliveryNotificationOptions is left as None
        /// after the call.
        /// </summary>
        public static void Send(MailMessage mail, string host, int port, string userName, string password, int timeoutMs)
        {
            if (mail == null) throw new ArgumentNullException("mail");
            if (string.IsNullOrEmpty(host)) throw new ArgumentException("Neni zadan SMTP server.");
            // A zero or negative timeout becomes 100000 ms, i.e. 100 s, and the same value bounds
            // the connect, every read and every write.
            if (timeoutMs <= 0) timeoutMs = 100000;

            // Obalky - prijemci jen pro prikazy RCPT TO, odesilatel pro MAIL FROM.
            List<string> recipients = new List<string>();
            // Duplicates are kept, so an address in both To and Bcc gets two RCPT TO commands.
            foreach (MailAddress a in mail.To) recipients.Add(a.Address);
            foreach (MailAddress a in mail.CC) recipients.Add(a.Address);
            foreach (MailAddress a in mail.Bcc) recipients.Add(a.Address);
            if (recipients.Count == 0) throw new InvalidOperationException("E-mail nema zadneho prijemce.");
            string sender = mail.From.Address;
            string notify = BuildNotify(mail.DeliveryNotificationOptions);
            // Doruceni potvrdi server podle parametru v obalce, ne hlavicka zpravy.
            mail.DeliveryNotificationOptions = DeliveryNotificationOptions.None;

            // The message is built before any connection is opened, so a message that cannot be
            // serialized fails without network traffic.
            byte[] data = SerializeMessage(mail);
            // TimeoutException and InvalidOperationException are rethrown unchanged, so messages
            // from Connect, Expect and Dialogue are not wrapped again by the handlers below.
            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    Connect(tcp, host, port, timeoutMs);
                    tcp.ReceiveTimeout = timeoutMs;
                    tcp.SendTimeout = timeoutMs;
                    NetworkStream network = tcp.GetStream();
                    network.ReadTimeout = timeoutMs;
                    network.WriteTimeout = timeoutMs;
                    // leaveInnerStreamOpen is false, so disposing the SslStream also closes the
                    // NetworkStream.
                    using (SslStream stream = new SslStream(network, false, new RemoteCertificateValidationCallback(ValidateServerCertificate)))
                    {
                        // The host name is the expected certificate name; no client certificates
                        // are sent and revocation is not checked.
                        stream.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);
                        Dialogue(new Session(stream), mail, sender, recipients, notify, data, userName, password);
                    }
                }
            }
            catch (TimeoutException) { throw; }
            catch (InvalidOperationException) { throw; }
            catch (AuthenticationException ae)
            {
                throw new InvalidOperationException("Nepodarilo se navazat zabezpecene spojeni (TLS 1.2) se serverem " + host + ":" + port + ". Zkontrolujte, ze server podporuje TLS 1.2 a ze jeho certifikat je platny a odpovida zadanemu nazvu serveru. (" + ae.Message + ")", ae);
            }
            catch (SocketException se)
            {
                throw new InvalidOperationException("Nelze se pripojit k serveru " + host + ":" + port + ": " + se.Message, se);
            }
            catch (IOException ioe)
            {
                // A read or write that ran past the timeout surfaces as IOException wrapping a
                // TimedOut SocketException and is reported as TimeoutException; other
                // IOExceptions, including the one ReadReply throws on a closed connection, become
                // InvalidOperationException.
                SocketException se = ioe.InnerException as SocketException;
                if (se != null && se.SocketErrorCode == SocketError.TimedOut)
                    throw new TimeoutException("Server " + host + ":" + port + " neodpovedel do " + (timeoutMs / 1000) + " s. Zkontrolujte server, port a sit.", ioe);
                throw new InvalidOperationException("Chyba komunikace se serverem " + host + ":" + port + ": " + ioe.Message, ioe);
            }
        }

        /// <summary>
        /// Each step must return its listed code, otherwise Expect throws and the session ends
        /// without QUIT. The EHLO reply lines are kept as the capability list for AUTH and DSN
        /// checks.
        /// </summary>
        private static void Dialogue(Session session, MailMessage mail, string sender, List<string> recipients, string notify, byte[] data, string userName, string password)
        {
            Reply reply = session.ReadReply();
            Expect(reply, "Pozdrav serveru", 220);

            reply = session.Command("EHLO " + GetLocalName());
            Expect(reply, "EHLO", 250);
            List<string> capabilities = reply.Lines;

            // Login is tried only when a user name is given; Authenticate itself returns silently
            // if the server advertises no AUTH line.
            if (!string.IsNullOrEmpty(userName))
                Authenticate(session, capabilities, userName, password);

            reply = session.Command("MAIL FROM:<" + sender + ">");
            Expect(reply, "MAIL FROM", 250);

            bool dsn = false;
            // NOTIFY is only sent when a capability line is exactly DSN after trimming and
            // upper-casing.
            foreach (string cap in capabilities)
                if (cap.Trim().ToUpperInvariant() == "DSN") dsn = true;

            List<string> rejected = new List<string>();
            foreach (string rcpt in recipients)
            {
                reply = session.Command("RCPT TO:<" + rcpt + ">" + (dsn ? notify : ""));
                // Every recipient is tried before deciding; a single rejection aborts the whole
                // send and lists each rejected address with its code and text.
                if (reply.Code != 250 && reply.Code != 251)
                    rejected.Add(rcpt + " (" + reply.Code + " " + reply.Text + ")");
            }
            if (rejected.Count > 0)
            {
                // QUIT is written without reading a reply, and write errors are ignored because an
                // exception follows anyway.
                try { session.WriteText("QUIT\r\n"); } catch (Exception) { }
                throw new InvalidOperationException("Server odmitl prijemce, e-mail nebyl odeslan: " + string.Join("; ", rejected.ToArray()));
            }

            reply = session.Command("DATA");
            Expect(reply, "DATA", 354);
            // After the 354 reply the dot-stuffed message is sent, and the next reply is the
            // server's verdict on the whole message.
            session.WriteBytes(PrepareData(data));
            reply = session.ReadReply();
            Expect(reply, "Odeslani zpravy", 250);
            try { session.WriteText("QUIT\r\n"); } catch (Exception) { }
        }

        /// <summary>
        /// Mechanisms are gathered from both "AUTH X Y" and "AUTH=X" lines; e.g. lines "AUTH LOGIN
        /// PLAIN" and "AUTH=LOGIN" give " LOGIN PLAIN LOGIN", and PLAIN is chosen because it is
        /// checked first.
        /// </summary>
        private static void Authenticate(Session session, List<string> capabilities, string userName, string password)
        {
            string auth = null;
            foreach (string cap in capabilities)
            {
                string c = cap.Trim().ToUpperInvariant();
                if (c.StartsWith("AUTH ") || c.StartsWith("AUTH="))
                    auth = (auth ?? "") + " " + c.Substring(5);
            }
            if (auth == null) return;
            string[] mech = auth.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Encoding enc = Encoding.UTF8;
            if (Array.IndexOf(mech, "PLAIN") >= 0)
            {
                // The PLAIN token is an empty authorization identity, NUL, user name, NUL,
                // password, UTF-8 encoded and then Base64.
                string token = Convert.ToBase64String(enc.GetBytes("\0" + userName + "\0" + password));
                Expect(session.Command("AUTH PLAIN " + token), "Prihlaseni (AUTH PLAIN)", 235);
            }
            else if (Array.IndexOf(mech, "LOGIN") >= 0)
            {
                // LOGIN needs two 334 prompts: the Base64 user name answers the first, and the
                // Base64 password answers the second and must yield 235.
                Expect(session.Command("AUTH LOGIN"), "Prihlaseni (AUTH LOGIN)", 334);
                Expect(session.Command(Convert.ToBase64String(enc.GetBytes(userName))), "Prihlaseni (uzivatel)", 334);
                Expect(session.Command(Convert.ToBase64String(enc.GetBytes(password ?? ""))), "Prihlaseni (heslo)", 235);
            }
            else
                throw new InvalidOperationException("Server nenabizi podporovany zpusob prihlaseni (PLAIN nebo LOGIN). Nabizi:" + auth);
        }

        private static void Expect(Reply reply, string step, params int[] expectedCodes)
        {
            if (Array.IndexOf(expectedCodes, reply.Code) < 0)
                throw new InvalidOperationException(step + ": server odpovedel " + reply.Code + " " + reply.Text);
        }

        private static void Connect(TcpClient tcp, string host, int port, int timeoutMs)
        {
            // TcpClient has no connect timeout of its own, so the asynchronous connect is awaited
            // on its wait handle and the client is closed if the wait expires.
            IAsyncResult pending = tcp.BeginConnect(host, port, null, null);
            if (!pending.AsyncWaitHandle.WaitOne(timeoutMs))
            {
                try { tcp.Close(); } catch (Exception) { }
                throw new TimeoutException("Nepodarilo se pripojit k serveru " + host + ":" + port + " do " + (timeoutMs / 1000) + " s.");
            }
            // EndConnect rethrows a failed connect as SocketException, which Send turns into
            // InvalidOperationException.
            tcp.EndConnect(pending);
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any chain, name-mismatch or missing-certificate error rejects the server, and the
            // handshake throws AuthenticationException.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        // Jmeno vlastniho pocitace do prikazu EHLO. Prazdne jmeno se nahradi
        // hodnotou localhost.
        private static string GetLocalName()
        {
            string name = "";
            try { name = Dns.GetHostName(); } catch (Exception) { }
            // Characters other than letters, digits, dot and hyphen are removed, e.g. "my_pc"
            // becomes "mypc".
            name = System.Text.RegularExpressions.Regex.Replace(name ?? "", "[^A-Za-z0-9.-]", "");
            return name.Length > 0 ? name : "localhost";
        }

        private static string BuildNotify(DeliveryNotificationOptions options)
        {
            if (options == DeliveryNotificationOptions.None) return "";
            // Never overrides every other flag; otherwise e.g. OnFailure|Delay gives "
            // NOTIFY=FAILURE,DELAY".
            if ((options & DeliveryNotificationOptions.Never) != 0) return " NOTIFY=NEVER";
            List<string> parts = new List<string>();
            if ((options & DeliveryNotificationOptions.OnSuccess) != 0) parts.Add("SUCCESS");
            if ((options & DeliveryNotificationOptions.OnFailure) != 0) parts.Add("FAILURE");
            if ((options & DeliveryNotificationOptions.Delay) != 0) parts.Add("DELAY");
            return parts.Count > 0 ? " NOTIFY=" + string.Join(",", parts.ToArray()) : "";
        }

        // Sestaveni zpravy do vlastnich bajtu (hlavicky + telo) obstara .NET
        // SmtpClient zapisem do docasneho adresare. Obalka SMTP protokolu
        // (MAIL FROM, RCPT TO) je od textu zpravy vedena zvlast.
        private static byte[] SerializeMessage(MailMessage mail)
        {
            // A fresh directory per call keeps concurrent sends apart and lets the code require
            // exactly one .eml file.
            string dir = Path.Combine(Path.GetTempPath(), "zenbetra_mail_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (SmtpClient sender = new SmtpClient())
                {
                    sender.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    sender.PickupDirectoryLocation = dir;
                    sender.Send(mail);
                }
                string[] written = Directory.GetFiles(dir, "*.eml");
                if (written.Length != 1) throw new InvalidOperationException("Nepodarilo se pripravit text e-mailu.");
                return StripEnvelopeHeaders(File.ReadAllBytes(written[0]));
            }
            finally
            {
                // The directory is removed even when serialization fails; a failed delete is
                // ignored.
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        // Zapsana zprava obsahuje radky X-Sender a X-Receiver s udaji obalky;
        // do odesilane zpravy nepatri, proto se vypousteji.
        private static byte[] StripEnvelopeHeaders(byte[] eml)
        {
            // Code page 28591 maps each byte to one char and back, so non-ASCII body bytes survive
            // the string round trip unchanged.
            Encoding lat1 = Encoding.GetEncoding(28591);
            string text = lat1.GetString(eml);
            // Headers end at the first blank line; the body is taken from bodyStart + 2, so it
            // starts with the CRLF that re-forms the blank line after the kept headers.
            int bodyStart = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (bodyStart < 0) throw new InvalidOperationException("Text e-mailu ma neocekavany format.");
            string[] headerLines = text.Substring(0, bodyStart).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string body = text.Substring(bodyStart + 2);
            StringBuilder kept = new StringBuilder(text.Length);
            bool drop = false;
            foreach (string line in headerLines)
            {
                // A folded continuation line follows the keep-or-drop decision of the header it
                // belongs to.
                if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t')) { if (!drop) kept.Append(line).Append("\r\n"); continue; }
                drop = line.StartsWith("X-Sender:", StringComparison.OrdinalIgnoreCase) ||
                       line.StartsWith("X-Receiver:", StringComparison.OrdinalIgnoreCase);
                if (!drop) kept.Append(line).Append("\r\n");
            }
            kept.Append(body);
            return lat1.GetBytes(kept.ToString());
        }

        // Tecka na zacatku radku se zdvoji a data se ukonci radkem s jedinou teckou.
        private static byte[] PrepareData(byte[] data)
        {
            // Example: ".x\r\nend" becomes "..x\r\nend\r\n.\r\n"; empty data yields "\r\n.\r\n".
            using (MemoryStream outBuf = new MemoryStream(data.Length + 1024))
            {
                bool lineStart = true;
                for (int i = 0; i < data.Length; i++)
                {
                    byte b = data[i];
                    if (lineStart && b == (byte)'.') outBuf.WriteByte((byte)'.');
                    outBuf.WriteByte(b);
                    // A line starts after each LF byte, so a dot following a bare LF is also
                    // doubled.
                    lineStart = (b == 10);
                }
                if (!(data.Length >= 2 && data[data.Length - 2] == 13 && data[data.Length - 1] == 10))
                {
                    outBuf.WriteByte((byte)13);
                    outBuf.WriteByte((byte)10);
                }
                byte[] end = Encoding.ASCII.GetBytes(".\r\n");
                outBuf.Write(end, 0, end.Length);
                return outBuf.ToArray();
            }
        }

        /// <summary>
        /// Code holds the code of the last reply line; Lines holds each line's text after the code
        /// and separator.
        /// </summary>
        private sealed class Reply
        {
            public int Code;
            public readonly List<string> Lines = new List<string>();
            public string Text { get { return string.Join(" | ", Lines.ToArray()); } }
        }

        private sealed class Session
        {
            private readonly Stream _stream;
            private readonly StreamReader _reader;

            public Session(Stream stream)
            {
                _stream = stream;
                // leaveOpen is true so this reader never closes the TLS stream, whose lifetime
                // belongs to Send.
                _reader = new StreamReader(stream, Encoding.ASCII, false, 1024, true);
            }

            /// <summary>
            /// Lines such as "250-SIZE" continue the reply and "250 OK" ends it; a bare "250" also
            /// ends it and adds an empty text line.
            /// </summary>
            public Reply ReadReply()
            {
                Reply reply = new Reply();
                string line;
                do
                {
                    line = _reader.ReadLine();
                    // A closed connection is raised as IOException, which Send reports as a
                    // communication error.
                    if (line == null) throw new IOException("Server neocekavane ukoncil spojeni.");
                    int code;
                    if (line.Length < 3 || !int.TryParse(line.Substring(0, 3), out code))
                        throw new InvalidOperationException("Neplatna odpoved SMTP serveru: " + line);
                    reply.Code = code;
                    reply.Lines.Add(line.Length > 4 ? line.Substring(4) : "");
                }
                while (line.Length >= 4 && line[3] == '-');
                return reply;
            }

            public void WriteText(string text)
            {
                // ASCII encoding turns non-ASCII characters in commands, such as addresses, into
                // '?'.
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }

            public void WriteBytes(byte[] bytes)
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }

            /// <summary>
            /// One command line is written and exactly one full reply read, so commands are never
            /// pipelined.
            /// </summary>
            public Reply Command(string command)
            {
                WriteText(command + "\r\n");
                return ReadReply();
            }
        }
    }
}
