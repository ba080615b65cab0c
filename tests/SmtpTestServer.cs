/*
 * Runs smtp_server.py under python3 on a free or given port and waits for its ready line. The
 * script gets a private folder, whose JSON files Messages reads back sorted by file name. Dispose
 * closes the script's standard input and kills it if it has not exited within 5 seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace DotNetLibZenbetra.Tests
{
    /// <summary>
    /// smtp_server.py (aiosmtpd) on 127.0.0.1; the messages it accepts are read back as JSON.
    /// </summary>
    sealed class SmtpTestServer : IDisposable
    {
        /// <summary>
        /// Also the parent of the database folder in KartyReleTests.
        /// </summary>
        public const string CertificateFolder = "/var/lib/zenbetra-tests";
        public readonly int Port;
        private readonly string folder = Run.Dir("smtp");
        private readonly Process process;

        public SmtpTestServer(string mode, string user = null, string password = null, int port = 0)
        {
            Port = port > 0 ? port : FreePort();
            string args = $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtp_server.py")}\" {Port} {mode} \"{folder}\"";
            // Certificate and key are passed for any TLS mode, and whenever a login is used, even
            // in plain mode.
            if (mode != "plain" || user != null)
                args += $" {CertificateFolder}/server.crt {CertificateFolder}/server.key";
            if (user != null)
                args += $" {user} {password}";
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            });
            // Standard error is read and dropped, so a full error pipe cannot block the server.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            if (process.StandardOutput.ReadLine() != "ready")
                throw new InvalidOperationException("The SMTP test server did not start.");
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and released
            // for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public List<JObject> Messages() =>
            Directory.GetFiles(folder, "*.json").OrderBy(f => f).Select(f => JObject.Parse(File.ReadAllText(f))).ToList();

        public JObject Single() => Messages().Single();

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(5000))
                process.Kill();
        }
    }
}
