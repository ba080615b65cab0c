/*
 * Drives Helper's relay, card and logging methods end to end against a real database and device
 * process. Each test gets a new Firebird database built from the schema file, and a device process
 * on two free ports. Start then fills Helper's static settings and device list. CheckRelayState
 * and HandleCard each replay one timer round and end with CommitQueuedUpdatesToDB, so Rows can
 * read the results. Helper's queues and device list are static and shared by all tests, so the
 * constructor clears the queues and Dispose disconnects the devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using Xunit;
using Zenbetra.KartyRele;
using Zenbetra.KartyRele.Classes;
using KartyReleSettings = Zenbetra.KartyRele.Properties.Settings;

namespace DotNetLibZenbetra.Tests
{
    /// <summary>
    /// 003's jobs under Mono, through Helper in the order that MainWindow joins them, against a
    /// Firebird database made from database/schema.sql and the relay stand-in (stubs/RelayDevice).
    /// </summary>
    public class KartyReleTests : IDisposable
    {
        private readonly string connectionString;
        private readonly Process device;

        public KartyReleTests()
        {
            // The SYSDBA password is the first ISC_PASSWORD="..." value found in the Firebird 3.0
            // password file.
            string password = Regex.Match(File.ReadAllText("/etc/firebird/3.0/SYSDBA.password"), "ISC_PASSWORD=\"([^\"]*)\"").Groups[1].Value;
            // xUnit makes a new instance for each test, so every test gets its own database file,
            // named by a fresh GUID.
            connectionString = $"User=SYSDBA;Password={password};Database={SmtpTestServer.CertificateFolder}/db/{Guid.NewGuid():N}.fdb;DataSource=localhost;Charset=UTF8";
            FbConnection.CreateDatabase(connectionString);
            // The schema is split at each ';' and only the pieces containing CREATE are run, so
            // text after the last ';' is skipped.
            foreach (string statement in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database", "schema.sql")).Split(';').Where(s => s.Contains("CREATE")))
                Sql(statement);

            // Both ports are set before the device process starts, because its arguments and Start
            // both read them from these settings.
            KartyReleSettings.Default.RelayPort = SmtpTestServer.FreePort();
            KartyReleSettings.Default.CardReaderPort = SmtpTestServer.FreePort();
            device = Run.StandIn("RelayDevice.exe", $"{KartyReleSettings.Default.RelayPort} {KartyReleSettings.Default.CardReaderPort}");
            Helper._DBUpdateQueue.Clear();
            Helper._LogToFileErrors.Clear();
        }

        public void Dispose()
        {
            foreach (Device d in Helper._Devices)
                d.Connected = false;
            if (!device.HasExited)
                device.Kill();
        }

        private void Sql(string sql)
        {
            using (var connection = new FbConnection(connectionString))
            {
                connection.Open();
                using (var command = new FbCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        private List<object[]> Rows(string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new FbConnection(connectionString))
            {
                connection.Open();
                using (var reader = new FbCommand(sql, connection).ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>
        /// Blocks until the device process answers ok, so its state has changed before the next
        /// Helper call asks it.
        /// </summary>
        private void DeviceSays(string line)
        {
            device.StandardInput.WriteLine(line);
            Assert.Equal("ok", device.StandardOutput.ReadLine());
        }

        /// <summary>
        /// MainWindow's start: the connection from the Vaha ini file, the devices, the e-mail
        /// settings, and the ports from the settings.
        /// </summary>
        private Device Start(string email = "to@example.com")
        {
            string ini = Path.Combine(Run.Dir("vaha"), "Vaha.ini");
            File.WriteAllText(ini, "[Vaha]\nConnectionString=" + connectionString + "\n");
            KartyReleSettings.Default.VahaIniFile = ini;
            Sql($"INSERT INTO EZSEZNAM VALUES (1, 'Brána', '127.0.0.1', '{email}', 'Brána otevřena', 'Brána byla otevřena.', 'Zenbetra')");
            Helper._Settings = new Settings { DBConnectionString = Helper.GetParamFromVahaIniFile("ConnectionString") };
            Helper._Devices = Helper.GetListOfDevices();
            Helper._Settings.SmtpSettings = Helper.GetSmtpSettings();
            foreach (Device d in Helper._Devices)
            {
                d.PortRelay = KartyReleSettings.Default.RelayPort;
                d.PortCardReader = KartyReleSettings.Default.CardReaderPort;
            }
            return Assert.Single(Helper._Devices);
        }

        /// <summary>MainWindow's relay timer.</summary>
        private static void CheckRelayState(Device d)
        {
            // A null answer keeps the old RelayState; otherwise an answer ending in 01 gives S and
            // any other answer gives V.
            string answer = Helper.SwitchRelay(d, KartyReleSettings.Default.RelayCommandState);
            if (answer != null)
                d.RelayState = answer.EndsWith("01") ? "S" : "V";
            Helper.LogRelayStates(new List<Device> { d });
            // Set only after LogRelayStates, so during that call RelayStatePrevious still holds
            // the last round's state.
            d.RelayStatePrevious = d.RelayState;
            Helper.CommitQueuedUpdatesToDB();
        }

        /// <summary>MainWindow's card timer, once the reader thread has read a card.</summary>
        private static void HandleCard(Device d)
        {
            // Polls up to 100 times at 100 ms, 10 s in all, for the reader thread to store card
            // data, then goes on regardless.
            for (int i = 0; i < 100 && string.IsNullOrEmpty(d.LastCardData); i++)
                Thread.Sleep(100);
            string cardNumber = Helper.GetCardNumber(d.LastCardData);
            d.LastCardData = null;
            bool cardActive = Helper.CheckIfCardIsActive(Helper._Settings.DBConnectionString, cardNumber);
            Helper.LogCardUsage(d, cardNumber, cardActive);
            if (cardActive)
                Helper.SwitchRelay(d, KartyReleSettings.Default.RelayCommandSwitch);
            Helper.CommitQueuedUpdatesToDB();
        }

        [Theory]
        [InlineData("to@example.com", "to@example.com")]
        [InlineData("x@refused.example.com", "Chyba při odesílání emailu!")]
        public void ARelaySwitchedOnIsWrittenToEzstavWithTheMailResult(string email, string mailResult)
        {
            using (var smtp = new SmtpTestServer("plain"))
            {
                Sql($"INSERT INTO PARAMETRY VALUES ('Relay Monitor', 'monitor@example.com', 'localhost', {smtp.Port}, '', '', 'N', 'N', 'N', 'N')");
                Sql("INSERT INTO EZSTAV (IDEXTERNIZARIZENI, STAVZARIZENI) VALUES (1, 'V')");
                Device d = Start(email);
                CheckRelayState(d);
                Assert.Equal("V", d.RelayState);
                // DBNull as DateTime? is null, so this checks that the first round, with the
                // device still at the V that EZSTAV holds, leaves DATUMACASTESTOVANI empty.
                Assert.Null(Rows("SELECT DATUMACASTESTOVANI FROM EZSTAV").Single()[0] as DateTime?);

                DeviceSays("on");
                CheckRelayState(d);
                // ODESLANEMAIL holds the address mailed to, or the error text when sending failed.
                var row = Rows("SELECT STAVZARIZENI, ODESLANEMAIL FROM EZSTAV WHERE IDEXTERNIZARIZENI=1").Single();
                Assert.Equal("S", row[0]);
                Assert.Equal(mailResult, row[1]);
                if (email == mailResult)
                {
                    var message = smtp.Single();
                    Assert.Equal("Brána otevřena", (string)message["headers"]["Subject"]);
                    Assert.Equal("Relay Monitor <monitor@example.com>", (string)message["headers"]["From"]);
                    // Expected body: the EZSEZNAM message text, a blank line and the row's last
                    // column, with line endings made \n and trailing space trimmed.
                    Assert.Equal("Brána byla otevřena.\n\nZenbetra", ((string)message["body"]).Replace("\r\n", "\n").TrimEnd());
                }
                else
                {
                    // SendMail's error text, through DeviceSendEmail's LogToDB.
                    Assert.Contains(" -------------- ", (string)Rows("SELECT TEXT FROM EZPROTOKOL").Single()[0]);
                    Assert.Empty(smtp.Messages());
                }
            }
        }

        [Fact]
        public void CardsAreReadLoggedAndAnActiveOneSwitchesTheRelay()
        {
            // Only 33793133 has a CIPOVEKARTY row; the expected rows log it with A and the
            // unlisted card 1 with N.
            Sql("INSERT INTO CIPOVEKARTY (KODKARTY, STAVCIPU) VALUES ('33793133', 0)");
            Device d = Start();
            CheckRelayState(d);
            Assert.True(d.Connected);
            // A background thread cannot keep the test process alive; HandleCard picks up what
            // ReadCard stores in LastCardData.
            new Thread(() => Helper.ReadCard(d, Helper._Settings.DBConnectionString)) { IsBackground = true }.Start();

            // In the expected rows 0000001 becomes card 1, and 203A46D, read as a hex number,
            // becomes 33793133.
            DeviceSays("card 0000001");
            HandleCard(d);
            Assert.Equal("V", Helper.SwitchRelay(d, KartyReleSettings.Default.RelayCommandState).EndsWith("01") ? "S" : "V");

            DeviceSays("card 203A46D");
            HandleCard(d);
            Assert.EndsWith("01", Helper.SwitchRelay(d, KartyReleSettings.Default.RelayCommandState));

            var rows = Rows("SELECT IDEXTERNIZARIZENI, KODKARTY, POVOLENOPOUZITI FROM EZPOUZITICIPU ORDER BY DATUMACAS, KODKARTY");
            // Both rows may share a DATUMACAS, so the joined rows are sorted as strings before
            // comparing; Trim drops spacing at each row's ends.
            Assert.Equal(new[] { "1|1|N", "1|33793133|A" }, rows.Select(r => string.Join("|", r).Trim()).OrderBy(r => r));
        }

        [Fact]
        public void ADeviceThatFailsHasItsErrorWrittenToEzprotokol()
        {
            Device d = Start();
            CheckRelayState(d);
            device.Kill();
            device.WaitForExit();
            CheckRelayState(d);
            // Exactly one EZPROTOKOL row must exist, and its text names the device's address and
            // relay port.
            Assert.Contains($"127.0.0.1:{KartyReleSettings.Default.RelayPort}", (string)Rows("SELECT TEXT FROM EZPROTOKOL").Single()[0]);
        }

        [Fact]
        public void ErrorsLoggedByAReaderThreadDuringCommitsAllReachEzprotokol()
        {
            Start();
            // 500 numbered messages, 1 ms apart, are queued while the main thread keeps
            // committing.
            var reader = new Thread(() =>
            {
                for (int i = 0; i < 500; i++, Thread.Sleep(1))
                    Helper.LogToDB($"Chyba ctecky {i}");
            });
            reader.Start();
            while (reader.IsAlive)
                Assert.True(Helper.CommitQueuedUpdatesToDB());
            Assert.True(Helper.CommitQueuedUpdatesToDB());
            // 500 distinct texts mean every message arrived, and the empty error list shows none
            // went to the file queue.
            Assert.Equal(500, Convert.ToInt32(Rows("SELECT COUNT(DISTINCT TEXT) FROM EZPROTOKOL").Single()[0]));
            Assert.Empty(Helper._LogToFileErrors);
        }

        [Fact]
        public void AFailedCommitMovesTheQueueToTheErrorFile()
        {
            Device d = Start();
            string logDir = $"{AppDomain.CurrentDomain.BaseDirectory}/{KartyReleSettings.Default.ErrorLogDir}";
            Directory.CreateDirectory(logDir);
            File.Delete($"{logDir}/{DateTime.Now:yyyy-MM-dd}.log");
            Helper.LogToDB("Zaznam pred chybou");
            // A 30-digit card number makes the commit return false, and the EZPROTOKOL entry
            // queued before it stays out of the database too, as the last assertion checks.
            Helper.LogCardUsage(d, new string('9', 30), false);
            Assert.False(Helper.CommitQueuedUpdatesToDB());
            Assert.Empty(Helper._DBUpdateQueue);
            // MainWindow writes the file queue after each commit.
            Assert.True(Helper.LogQueueToFile());
            // The second call writes nothing new: the regex below must find the EZPROTOKOL insert
            // exactly once.
            Assert.True(Helper.LogQueueToFile());
            string log = File.ReadAllText($"{logDir}/{DateTime.Now:yyyy-MM-dd}.log");
            Assert.Single(Regex.Matches(log, "INSERT INTO EZPROTOKOL\\(TEXT, DATUMACAS\\) VALUES\\('Zaznam pred chybou'"));
            Assert.Contains($"'{new string('9', 30)}'", log);
            Assert.Empty(Rows("SELECT TEXT FROM EZPROTOKOL"));
        }
    }

    /// <summary>
    /// Checks what the build ships, with no database or device: the compiled start window and the
    /// default ini path.
    /// </summary>
    public class KartyReleStartTests
    {
        [Fact]
        public void TheStartWindowAndTheSettingsShipInTheBuild()
        {
            // App.xaml's StartupUri "MainWindow.xaml" is looked up as mainwindow.baml at the root.
            using (var resources = new ResourceReader(typeof(Helper).Assembly.GetManifestResourceStream("ZenbetraKartyRele.g.resources")))
                Assert.Contains("mainwindow.baml", resources.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
            // Reads the config file beside the assembly, so the shipped default is checked, not
            // the VahaIniFile value that KartyReleTests sets in memory.
            var config = ConfigurationManager.OpenExeConfiguration(typeof(Helper).Assembly.Location);
            var settings = (ClientSettingsSection)config.GetSection("userSettings/Zenbetra.KartyRele.Properties.Settings");
            Assert.Equal("C:\\Vaha\\Vaha.ini", settings.Settings.Get("VahaIniFile").Value.ValueXml.InnerText);
        }
    }
}
