using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DotNetLibZenbetra.Tests
{
    /// <summary>
    /// Debian's apache2 on 127.0.0.1 in one process: /snapshot.jpg behind Digest authentication,
    /// as an IP camera serves it, and /open.jpg and /data.txt open to all.
    /// </summary>
    sealed class CameraServer : IDisposable
    {
        public const string User = "kamera", Password = "heslo", Text = "Zenbetra data řádek";
        public readonly int Port = SmtpTestServer.FreePort();
        public readonly byte[] Snapshot;
        private readonly Process process;

        public CameraServer()
        {
            string dir = Run.Dir("camera");
            string www = Path.Combine(dir, "www");
            Directory.CreateDirectory(www);
            Snapshot = File.ReadAllBytes(Run.Data("snapshot.jpg"));
            File.WriteAllBytes(Path.Combine(www, "snapshot.jpg"), Snapshot);
            File.WriteAllBytes(Path.Combine(www, "open.jpg"), Snapshot);
            File.WriteAllText(Path.Combine(www, "data.txt"), Text);
            // The Digest hash is the lowercase hex MD5 of "user:realm:password"; the realm
            // "camera" must match AuthName below, or no login succeeds.
            string hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes($"{User}:camera:{Password}"))).Replace("-", "").ToLowerInvariant();
            // One line in htdigest form, user:realm:hash, read through AuthUserFile.
            File.WriteAllText(Path.Combine(dir, "digest"), $"{User}:camera:{hash}\n");
            string modules = "/usr/lib/apache2/modules/";
            // Apache will not start without an MPM, so prefork is loaded along with the modules
            // that Digest authentication and Require need.
            File.WriteAllText(Path.Combine(dir, "apache2.conf"), string.Join("\n",
                $"LoadModule mpm_prefork_module {modules}mod_mpm_prefork.so",
                $"LoadModule authn_core_module {modules}mod_authn_core.so",
                $"LoadModule authn_file_module {modules}mod_authn_file.so",
                $"LoadModule authz_core_module {modules}mod_authz_core.so",
                $"LoadModule authz_user_module {modules}mod_authz_user.so",
                $"LoadModule auth_digest_module {modules}mod_auth_digest.so",
                "User www-data", "Group www-data", "ServerName localhost",
                $"Listen 127.0.0.1:{Port}", $"PidFile {dir}/apache2.pid", $"ErrorLog {dir}/error.log",
                $"DocumentRoot {www}", $"<Directory {www}>", "  Require all granted", "</Directory>",
                "<Location /snapshot.jpg>", "  AuthType Digest", "  AuthName camera", "  AuthDigestProvider file",
                $"  AuthUserFile {dir}/digest", "  Require valid-user", "</Location>", ""));
            // With -X apache stays in one foreground process, so killing this process stops the
            // whole server.
            process = Process.Start(new ProcessStartInfo("/usr/sbin/apache2", $"-X -f {dir}/apache2.conf") { UseShellExecute = false });
            // Waits up to 100 tries of 100 ms, about 10 seconds, for the port to accept, then
            // fails with the error log.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("apache2 did not start: " + File.ReadAllText(Path.Combine(dir, "error.log")));
        }

        /// <summary>
        /// Only the process is stopped; the run folder and its files stay.
        /// </summary>
        public void Dispose() => process.Kill();
    }
}
