/*
 * Talks to relay and card-reader devices over TCP and records what happens in a Firebird database.
 * Device state lives in the shared static _Devices list: TCPWriteRead and TCPReadCard look devices
 * up there by Host or Id and set Connected as connections succeed or time out, while
 * GetListOfDevices builds a device list from the database. Database writes are not run directly:
 * LogCardUsage, LogRelayStates and the LogToDB overloads queue SQL text in _DBUpdateQueue, and
 * CommitQueuedUpdatesToDB runs the whole queue in one transaction. Statements that fail to commit,
 * and errors that cannot go to the database, go to _LogToFileErrors, which LogQueueToFile later
 * appends to a daily log file. _Settings has to be assigned before any database or email method
 * runs.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Zenbetra.KartyRele.Classes;

namespace Zenbetra.KartyRele
{
    /// <summary>
    /// Holds only static members, so all state below is shared across the application and the
    /// threads that call into it.
    /// </summary>
    class Helper
    {
        /// <summary>
        /// Shared by the caller's thread and the card-reader loops. FindIndex takes the first
        /// match, so a repeated Host or Id makes every lookup land on the first such device.
        /// </summary>
        public static List<Classes.Device> _Devices = new List<Classes.Device>();
        public static List<Thread> _DeviceCheckThreads = new List<Thread>();
        public static DispatcherTimer _TimerRestartCard = new DispatcherTimer();
        public static List<DispatcherTimer> _TimerCheckStates = new List<DispatcherTimer>();
        public static List<DispatcherTimer> _TimerReadCards = new List<DispatcherTimer>();
        /// <summary>
        /// SQL statements waiting for CommitQueuedUpdatesToDB; every method in this class that adds
        /// to it locks on the list itself, because card-reader threads queue errors while a commit
        /// may be running.
        /// </summary>
        public static List<string> _DBUpdateQueue = new List<string>();
        /// <summary>
        /// In-memory entries for the error log file, filled by LogToErrorFile and by
        /// CommitQueuedUpdatesToDB when a commit fails; nothing reaches disk until LogQueueToFile
        /// runs.
        /// </summary>
        public static List<string> _LogToFileErrors = new List<string>();
        /// <summary>
        /// Read by the database methods and by DeviceSendEmail for DBConnectionString and
        /// SmtpSettings, so it must be assigned before they are called.
        /// </summary>
        public static Classes.Settings _Settings;

        
        /// <summary>
        /// Sends one hex-encoded command to server:port and returns the reply as lowercase hex, or
        /// null when the device cannot be reached or anything fails. As a side effect the device
        /// entry with this Host is marked Connected or not, and that flag decides whether an outage
        /// is logged.
        /// </summary>
        public static string TCPWriteRead(string server, int port, int length, string stringData)
        {

            try
            {
                using (TcpClient client = new TcpClient())
                {
                    var result = client.BeginConnect(server, port, null, null);

                    // Waits at most DeviceConnectionTimeout milliseconds for the connect; the
                    // later Read gives up after DeviceReconnectInterval milliseconds and throws,
                    // which ends in the catch below.
                    bool connected = result.AsyncWaitHandle.WaitOne(Properties.Settings.Default.DeviceConnectionTimeout);
                    client.ReceiveTimeout = Properties.Settings.Default.DeviceReconnectInterval;

                    if (!connected)
                    {
                        //jestlize se nedari pripojit v pozadavanem casovem intervalu, zarizeni je offline
                        _Devices[Helper._Devices.FindIndex(d => d.Host == server)].RelayState = _Devices[Helper._Devices.FindIndex(d => d.Host == server)].RelayState.ToLower();
                        // RelayState has just been lower-cased, e.g. "S" becomes "s". Only the
                        // first failed attempt on a device still marked Connected throws, so an
                        // outage is logged once and later attempts return null quietly until a
                        // connect succeeds again.
                        if (_Devices[Helper._Devices.FindIndex(d => d.Host == server)].Connected)
                        {
                            _Devices[Helper._Devices.FindIndex(d => d.Host == server)].Connected = false;
                            // The throw is caught below, queued for the database with the
                            // endpoint, and turned into a null return.
                            throw new Exception($"Nedaří se připojit k {server}:{port}!");
                        }
                        else
                        {
                            //pokud je zarizeni offline a zadna vyjimka se nevyhodila, je nutne vratit nejakou hodnotu
                            return null;
                        }
                        
                    }
                    //v opacnem pripade je spojeni nastavene a zaroven pripojene je nastaveno na true
                    _Devices[Helper._Devices.FindIndex(d => d.Host == server)].Connected = true;

                    //ziskani ridici prikazu rele v HEX formatu a prevedeni na bytovou posloupnost
                    var data = StringToByteArray(stringData);

                    using (NetworkStream stream = client.GetStream())
                    {
                        stream.Write(data, 0, data.Length);

                        // A single Read fills at most length bytes; bytes it does not fill stay
                        // zero and come back as "00" pairs. Example: SwitchRelay asks for 9 bytes,
                        // so the result is 18 hex characters.
                        data = new byte[length];

                        stream.Read(data, 0, data.Length);

                        return ByteArrayToString(data);
                    }
                    
                }
            
            }
            catch (Exception ex)
            {
                // Covers connect errors, the offline throw above and read timeouts; each is queued
                // for the database rather than written at once.
                LogToDB($"{server}:{port}", ex);
                return null;
            }

        }

        /// <summary>
        /// Loops for as long as the device's entry in _Devices stays Connected: connects to the
        /// card-reader port, then on that connection repeatedly writes a buffer and reads a reply
        /// of length bytes, storing replies with a recognised ending in device.LastCardData. A
        /// failed connect on a device still marked Connected clears the flag and throws, which is
        /// logged and ends the loop at the next check.
        /// </summary>
        public static void TCPReadCard(Classes.Device device, int length, string dbConnectionString)
        {
            //pokud ctecka neni pripojena, nebude vubec nacitat
            while (_Devices[Helper._Devices.FindIndex(d => d.Id == device.Id)].Connected)
            {
                try
                {

                    using (TcpClient client = new TcpClient())
                    {
                        var result = client.BeginConnect(device.Host, device.PortCardReader, null, null);

                        bool connected = result.AsyncWaitHandle.WaitOne(Properties.Settings.Default.DeviceConnectionTimeout);
                        // As in TCPWriteRead, a Read that gets no data within
                        // DeviceReconnectInterval throws IOException; that is swallowed below, so
                        // a silent reader gets a fresh connection on the next pass of the outer
                        // loop.
                        client.ReceiveTimeout = Properties.Settings.Default.DeviceReconnectInterval;

                        if (!connected)
                        {
                            if (device.Connected)
                            {
                                _Devices[Helper._Devices.FindIndex(d => d.Id == device.Id)].Connected = false;
                                throw new Exception($"Nedaří se připojit k {device.Host}:{device.PortCardReader}!");
                            }
                        }
                        else
                        {

                            // Sets the flag on the passed device object, which is written back
                            // into _Devices when a reply with a recognised ending arrives.
                            device.Connected = true;
                        }

                        // When the connect failed without throwing, client.Connected is false, so
                        // this pass does nothing and the outer loop tries again.
                        if (client.Connected)
                        {
                            using (NetworkStream stream = client.GetStream())
                            {
                                //data je void, jedinou informaci, kterou rele posila
                                //se prijima asynchronne
                                var data = new byte[length];

                                // The first write sends length zero bytes; each later pass sends
                                // the buffer read on the previous pass, since data is reassigned
                                // before the Read.
                                while (client.Connected)
                                {
                                    stream.Write(data, 0, data.Length);

                                    data = new byte[length];

                                    stream.Read(data, 0, data.Length);

                                    string responseData = ByteArrayToString(data);

                                    // Every raw reply is echoed to the console as hex, whether or
                                    // not it matches one of the endings checked below.
                                    Console.WriteLine(responseData);
                                    if (responseData.EndsWith("0300") || responseData.EndsWith("03") || responseData.EndsWith("030000000000"))
                                    {
                                        // Replies are matched by their hex ending. "03" is tested
                                        // first and the longer endings finish in "00", so this
                                        // branch takes only replies ending in "03", stored
                                        // unchanged; a reply ending in "0300" loses its last two
                                        // characters and gets "02" in front, e.g. "1234567a0300"
                                        // becomes "021234567a03".
                                        if (responseData.EndsWith("03"))
                                            device.LastCardData = responseData;
                                        else if (responseData.EndsWith("0300"))
                                            device.LastCardData = $"02{responseData.Substring(0, responseData.Length - 2)}";
                                        else if (responseData.EndsWith("030000000000"))
                                            device.LastCardData = $"02{responseData.Substring(0, responseData.Length - 10)}";

                                        // Writes the device back into its slot in _Devices so that
                                        // code reading the list sees the new LastCardData and
                                        // Connected.
                                        _Devices[Helper._Devices.FindIndex(d => d.Id == device.Id)] = device;
                                    }
                                    
                                }
                            }


                      }

                        
                    }
                }
                catch (IOException)
                {
                }
                catch (Exception ex)
                {
                    // Any other failure is queued for the database with the reader's endpoint; the
                    // outer loop then re-checks Connected and, if it is still set, reconnects.
                    LogToDB($"{device.Host}:{device.PortCardReader}", ex);
                }
            }
            
            
        }


        /// <summary>
        /// Relay replies are read as 9 bytes, i.e. 18 hex characters; the result is null when the
        /// relay is offline.
        /// </summary>
        public static string SwitchRelay(Classes.Device device, string command)
        {
            return TCPWriteRead(device.Host, device.PortRelay, 9, command);
            
        }

        /// <summary>
        /// Card replies are read as 12 bytes, which is the 24-character form GetCardNumber handles
        /// with its ASCII branch. The call blocks the calling thread until the device stops being
        /// Connected.
        /// </summary>
        public static void ReadCard(Classes.Device device, string dbConnectionString)
        {
            TCPReadCard(device, 12, dbConnectionString);

        }

        /// <summary>
        /// Parses each pair of hex characters into one byte, e.g. "0A1F" gives {0x0A, 0x1F}; upper
        /// and lower case both parse, and an odd-length string throws because the last Substring
        /// runs past the end.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        /// <summary>
        /// Reverse of StringToByteArray, always in lowercase: {0x0A, 0xFF} gives "0aff".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);

            return hex.ToString();
        }


        /// <summary>
        /// Turns a reader reply in hex into a decimal card number. A 24-character reply keeps the
        /// 14 characters from index 4, reads them as ASCII codes and parses the resulting text as
        /// hex; any other length drops the first 2 and last 6 characters and parses the rest as hex
        /// directly, e.g. "ab12cd345678" gives "12cd", which is 4813. Non-hex text makes
        /// Int64.Parse throw, and nothing here catches it.
        /// </summary>
        public static string GetCardNumber(string data)
        {
            string retVal = "";


            if (data.Length == 24)
            {
                //vrati se cteni 6 bytu (tedy 12 znaku)
                //klicovych je dalsich 7 (tedy 14 znaku)
                //00 01 00 00 20 3a 46 6d 09 03
                retVal = data.Substring(4, data.Length - 10);
                retVal = HexString2Ascii(retVal);
            }
            else
                retVal = data.Substring(2, data.Length - 8);

            
            return Int64.Parse(retVal, NumberStyles.HexNumber).ToString();
        }

        /// <summary>
        /// Reads each hex pair as a character code, e.g. "3431" gives "41"; a trailing odd
        /// character is skipped because the loop stops once fewer than two remain.
        /// </summary>
        private static string HexString2Ascii(string hexString)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i <= hexString.Length - 2; i += 2)
            {
                sb.Append(Convert.ToString(Convert.ToChar(Int32.Parse(hexString.Substring(i, 2), NumberStyles.HexNumber))));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same pair-to-character decoding as HexString2Ascii, done by cutting two characters off
        /// the front on each pass; an odd length throws at the last Substring.
        /// </summary>
        private static string ConvertHexToString(string HexValue)
        {
            string StrValue = "";
            while (HexValue.Length > 0)
            {
                StrValue += Convert.ToChar(Convert.ToUInt32(HexValue.Substring(0, 2), 16)).ToString();
                HexValue = HexValue.Substring(2, HexValue.Length - 2);
            }
            return StrValue;
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a quoted SQL string literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Returns an open connection, or null with the error queued for the log file. Callers wrap
        /// the result in using, which accepts null, so the failure shows up as an exception at the
        /// first use of the connection.
        /// </summary>
        public static FbConnection DBCreateConnection(string connectionString)
        {
            try
            {
                FbConnection con = new FbConnection(connectionString);
                con.Open();
                return con;

            }
            catch (Exception ex)
            {
                LogToErrorFile(ex);
                return null;
            }
           
        }

        /// <summary>
        /// Returns the text after "paramName=" on the first line of the VahaIniFile that starts
        /// with it, e.g. "Port=5000" gives "5000"; the match is case-sensitive and allows nothing
        /// before the name. A missing file or key is queued for the error file and yields an empty
        /// string, the same result as a key with an empty value.
        /// </summary>
        public static string GetParamFromVahaIniFile(string paramName)
        {
            try
            {
                if (File.Exists(Properties.Settings.Default.VahaIniFile))
                {
                    List<String> iniFile = File.ReadAllLines(Properties.Settings.Default.VahaIniFile).ToList();

                    String param = iniFile.Find(p => p.StartsWith($"{paramName}="));

                    if (String.IsNullOrEmpty(param))
                        throw new Exception($"Parametr {paramName} v {Properties.Settings.Default.VahaIniFile} nenalezen!");

                    return param.Substring(paramName.Length + 1);
                }
                else
                {
                    throw new Exception($"INI soubor {Properties.Settings.Default.VahaIniFile} nenalezen!");
                }
                
            }
            catch (Exception ex)
            {
                LogToErrorFile(ex);
            }

            return string.Empty;

        }

        /// <summary>
        /// True only when a row with this code and STAVCIPU=0 exists; the code goes in as a query
        /// parameter and the query runs against _Settings.DBConnectionString. Any failure,
        /// including a failed connection, is queued for the error file and gives false.
        /// </summary>
        public static bool CheckIfCardIsActive(string connectionString, string cardNumber)
        {
            bool retVal = false;

            try
            {
                using (FbConnection conn = DBCreateConnection(_Settings.DBConnectionString))
                {
                    using (FbCommand cmd = new FbCommand("SELECT KODKARTY FROM CIPOVEKARTY WHERE STAVCIPU=0 AND KODKARTY=@cardNumber", conn))
                    {
                        cmd.Parameters.AddWithValue("@cardNumber", cardNumber ?? string.Empty);
                        FbDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                            retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogToErrorFile(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Builds a fresh Device list from EZSEZNAM, skipping rows with an empty IPADRESA, with the
        /// current state joined from EZSTAV. A device without an EZSTAV row gets "X" as both
        /// previous and current state. On an error the devices read so far are returned and the
        /// error is queued for the database.
        /// </summary>
        public static List<Classes.Device> GetListOfDevices()
        {
            var devices = new List<Classes.Device>();

            try { 
            using (FbConnection conn = DBCreateConnection(_Settings.DBConnectionString))
            {
                using (FbCommand cmd = new FbCommand("SELECT SEZNAM.IDEXTERNIZARIZENI, SEZNAM.NAZEVEXTERNIHOZARIZENI, SEZNAM.IPADRESA, STAV.STAVZARIZENI, SEZNAM.EMAIL, SEZNAM.SUBJEKT, SEZNAM.BODY, SEZNAM.PODPIS FROM EZSEZNAM SEZNAM LEFT JOIN EZSTAV STAV ON STAV.IDEXTERNIZARIZENI = SEZNAM.IDEXTERNIZARIZENI WHERE SEZNAM.IPADRESA <> '' ORDER BY IDEXTERNIZARIZENI", conn))
                {
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                            while (reader.Read())
                            {
                                Classes.Device deviceItem = new Classes.Device();
                                deviceItem.Id = Int32.Parse(reader[0].ToString());
                                deviceItem.Name = reader[1].ToString();
                                deviceItem.Host = reader[2].ToString();
                                deviceItem.RelayStatePrevious = String.IsNullOrEmpty(reader[3].ToString()) ? "X" : reader[3].ToString();
                                deviceItem.RelayState = deviceItem.RelayStatePrevious;
                                deviceItem.Email = reader[4].ToString();
                                deviceItem.Subject = reader[5].ToString();
                                deviceItem.Body = reader[6].ToString();
                                deviceItem.Signature = reader[7].ToString();
                                devices.Add(deviceItem);
                            }
                    }
                }
            }
        }
            catch (Exception ex)
            {
                LogToDB(ex);
            }
            return devices;
        }

        /// <summary>
        /// Reads PARAMETRY into an SmtpSettings object; with several rows the last one wins, with
        /// none the defaults stay. The four flags are true only for the text "A". A non-numeric
        /// port throws into the catch, keeping the fields read before it.
        /// </summary>
        public static Classes.SmtpSettings GetSmtpSettings()
        {
            var smtpSettings = new Classes.SmtpSettings();

            try { 
            using (FbConnection conn = DBCreateConnection(_Settings.DBConnectionString))
            {
                using (FbCommand cmd = new FbCommand("SELECT EMAILJMENOODESILATELE, EMAILEMAILODESILATELE, EMAILSMTPSERVER, EMAILSMTPPORT, EMAILUSERID, EMAILPASSWORD, EMAILENABLESSL, EMAILDEFAULTCREDENTIALS, EMAILREQUESTREADRECEIPT, EMAILREQUESTDELIVERY FROM PARAMETRY", conn))
                {
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            smtpSettings.SenderName = reader[0].ToString();
                            smtpSettings.Sender = reader[1].ToString();
                            smtpSettings.SmtpServer = reader[2].ToString();
                            smtpSettings.SmtpPort = Int32.Parse(reader[3].ToString());
                            smtpSettings.User = reader[4].ToString();
                            smtpSettings.UserPassword = reader[5].ToString();
                            smtpSettings.EnableSSL = reader[6].ToString() == "A";
                            smtpSettings.UseDefaultCredentials = reader[7].ToString() == "A";
                            smtpSettings.RequestReadReceipt = reader[8].ToString() == "A";
                            smtpSettings.RequestDelivery = reader[9].ToString() == "A";
                        }

                    }
                }
            }
            }
            catch (Exception ex)
            {
                LogToDB(ex);
            }
            return smtpSettings;
        }

        /// <summary>
        /// Queues an insert into EZPOUZITICIPU with "A" or "N" for the permission and the local
        /// time; nothing is written until the next commit. It returns false on every path, so the
        /// return value carries no result.
        /// </summary>
        public static bool LogCardUsage(Classes.Device device, string cardNumber, bool cardActive)
        {
            try { 
            string statement = $"INSERT INTO EZPOUZITICIPU(IDEXTERNIZARIZENI, KODKARTY, POVOLENOPOUZITI, DATUMACAS) VALUES ({device.Id}, '{EscapeSql(cardNumber)}', '{(cardActive ? "A" : "N")}', '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}')";
            lock (_DBUpdateQueue) _DBUpdateQueue.Add(statement);
            }
            catch (Exception ex)
            {
                LogToDB(ex);
            }
            return false;
        }

        /// <summary>
        /// Queues the EZSTAV change for each device. A device that already has an EZSTAV row gets
        /// an UPDATE, and when it is connected and went from "V" to "S" an email is sent first and
        /// its outcome, recipient or error text, goes into ODESLANEMAIL; a device without a row
        /// gets an INSERT. Either statement is queued only for a connected device whose state
        /// changed, while the existence query runs for every device. A failure for one device is
        /// logged and the loop moves on.
        /// </summary>
        public static void LogRelayStates(List<Classes.Device> devices)
        {
                using (FbConnection conn = DBCreateConnection(_Settings.DBConnectionString))
                { 
                    foreach (Classes.Device d in devices)
                    {
                        //kontrola v databazi, zda je jiz v tabulce EZSTAV zapsan stav daneho zarizeni
                        string sql = $"SELECT IDEXTERNIZARIZENI, STAVZARIZENI FROM EZSTAV WHERE IDEXTERNIZARIZENI={d.Id}";
                        try
                        {
                            using (FbCommand cmd = new FbCommand(sql, conn))
                            { 
                                FbDataReader reader = cmd.ExecuteReader();
                                string statement = "";
                                if (reader.Read())
                                { 
                                    string emailResult = string.Empty;
                                    if ((d.Connected) && (d.RelayStatePrevious == "V") && (d.RelayState == "S"))
                                    {
                                        //pokud je pripojen a predtim byl v uzavrenem stavu a ted je ve stavu otevreno, posle se email
                                        emailResult = DeviceSendEmail(d);
                                    }

                                    statement = $"UPDATE EZSTAV SET STAVZARIZENI='{EscapeSql(d.RelayState)}', DATUMACASTESTOVANI='{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}', ODESLANEMAIL='{EscapeSql(emailResult)}' WHERE IDEXTERNIZARIZENI={d.Id}";
                                }
                                else
                                    statement = $"INSERT INTO EZSTAV(IDEXTERNIZARIZENI,  STAVZARIZENI, DATUMACASTESTOVANI) VALUES({d.Id}, '{EscapeSql(d.RelayState)}', '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}')";
                                reader.Close();

                                if (d.Connected && d.RelayStatePrevious != d.RelayState)
                                    lock (_DBUpdateQueue) _DBUpdateQueue.Add(statement);


                            }
                        }
                        catch (Exception ex)
                        {
                            LogToDB(ex);
                        }
                    }
                }
        }

        /// <summary>
        /// Queues the message and stack trace as an EZPROTOKOL entry. If queuing itself throws, a
        /// notice, the original error and the new one go to the error file queue instead.
        /// </summary>
        public static void LogToDB(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(ex.Message);
            sb.AppendLine(ex.StackTrace);
            try
            {
                LogToDB(sb.ToString());
            }
            catch (Exception exx)
            {
                LogToErrorFile("Nepodařilo se zapsat chybu do protokolu DB! Následuje chyba + původní...");
                LogToErrorFile(ex);
                LogToErrorFile(exx);
            }
        }

        /// <summary>
        /// Same as the overload above, with the caller's context line, such as host:port, placed
        /// before the message.
        /// </summary>
        public static void LogToDB(string message, Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(message);
            sb.AppendLine(ex.Message);
            sb.AppendLine(ex.StackTrace);
            try
            {
                LogToDB(sb.ToString());
            }
            catch (Exception exx)
            {
                LogToErrorFile("Nepodařilo se zapsat chybu do protokolu DB! Následuje chyba + původní...");
                LogToErrorFile(ex);
                LogToErrorFile(exx);
            }
        }


        /// <summary>
        /// With updateNow the whole queue, this entry included, is committed at once; otherwise the
        /// entry waits for the next commit.
        /// </summary>
        public static void LogToDB(string message, bool updateNow)
        {
            if (updateNow)
            {
                LogToDB(message);
                CommitQueuedUpdatesToDB();
                return;
            }

            LogToDB(message);
        }
        /// <summary>
        /// Cuts the text to 999 characters and turns single quotes into double quotes rather than
        /// doubling them as EscapeSql does, e.g. can't is stored as can"t, so the text stays inside
        /// the quoted literal.
        /// </summary>
        public static void LogToDB(string message)
        {
            string str = message ?? String.Empty;
            if (str.Length > 999)
                str = message.Substring(0, 999);

            string statement = $"INSERT INTO EZPROTOKOL(TEXT, DATUMACAS) VALUES('{str.Replace("'", "\"")}', '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}')";
            lock (_DBUpdateQueue) _DBUpdateQueue.Add(statement);
        }

        /// <summary>
        /// Runs every queued statement in one transaction, so either all are stored or none. When a
        /// statement fails the transaction is rolled back, all queued statements move to
        /// _LogToFileErrors, the queue is emptied and false is returned. When the connection or
        /// transaction cannot be started, the statements move to the file queue the same way but
        /// the method returns true.
        /// </summary>
        public static bool CommitQueuedUpdatesToDB()
        { 
            // Reader threads queue their errors at any time, so the queue is held until the
            // commit is done and nothing queued meanwhile is cleared unwritten.
            lock (_DBUpdateQueue)
            {
                try
                {
                    using (FbConnection conn = DBCreateConnection(_Settings.DBConnectionString))
                    {
                        FbTransaction transaction = conn.BeginTransaction();
                        try
                        {
                            if (_DBUpdateQueue != null && _DBUpdateQueue.Count > 0)
                            {
                                foreach (string query in _DBUpdateQueue.ToList())
                                {
                                    using (FbCommand cmd = new FbCommand(query, conn, transaction))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            transaction.Commit();
                            // Clearing only after Commit keeps the statements queued if Commit
                            // throws, so the catch can still move them to the file queue.
                            _DBUpdateQueue.Clear();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            foreach (string query in _DBUpdateQueue.ToList())
                            {
                                _LogToFileErrors.Add(query);
                            }
                            _DBUpdateQueue.Clear();
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    foreach (string query in _DBUpdateQueue.ToList())
                    {
                        _LogToFileErrors.Add(query);
                    }
                    _DBUpdateQueue.Clear();
                }
            }
            return true;

        }

        /// <summary>
        /// Appends each pending entry to a log file named by today's date under ErrorLogDir in the
        /// application folder, with a separator and timestamp per entry. The path is rebuilt for
        /// every entry, so a run across midnight splits entries by the day they are written. An I/O
        /// error returns false and leaves the unwritten entries queued for the next call.
        /// </summary>
        public static bool LogQueueToFile()
        {
            try
            {
                if ( _LogToFileErrors != null && _LogToFileErrors.Count > 0)
                {
                    foreach (string str in _LogToFileErrors.ToList())
                    {
                        string logFile = $"{AppDomain.CurrentDomain.BaseDirectory}/{Properties.Settings.Default.ErrorLogDir}/{DateTime.Now.ToString("yyyy-MM-dd")}.log";
                        Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                        using (StreamWriter w = File.AppendText(logFile))
                        {
                            w.WriteLine("-----------------------------------");
                            w.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            w.WriteLine("-----------------------------------");
                            w.WriteLine(str);
                            w.WriteLine();
                        }
                        // A written entry leaves the queue, so the next call doesn't write it again.
                        _LogToFileErrors.Remove(str);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

                return true;
        }

        /// <summary>
        /// Only adds to the in-memory list; the text reaches disk when LogQueueToFile runs.
        /// </summary>
        public static void LogToErrorFile(string str)
        {
            _LogToFileErrors.Add(str);
        }

        public static void LogToErrorFile(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(ex.Message);
            sb.AppendLine(ex.StackTrace);

            LogToErrorFile(sb.ToString());
        }

        /// <summary>
        /// Sends the device's email with the SMTP values from _Settings, joining Body and Signature
        /// with a blank line. Returns the recipient address when the library answers "OK"; any
        /// other answer is thrown, queued for the database and replaced by a fixed error text,
        /// which LogRelayStates stores as the email result.
        /// </summary>
        public static string DeviceSendEmail(Device device)
        {
            try { 
            string emailResult = DLL.DotNetLibZenbetra.SendMail(false, Helper._Settings.SmtpSettings.SmtpServer, Helper._Settings.SmtpSettings.SmtpPort, Helper._Settings.SmtpSettings.UseDefaultCredentials, Helper._Settings.SmtpSettings.EnableSSL ? 1 : 0, Helper._Settings.SmtpSettings.User, Helper._Settings.SmtpSettings.UserPassword,
                                    Helper._Settings.SmtpSettings.Sender, Helper._Settings.SmtpSettings.SenderName, Helper._Settings.SmtpSettings.Sender,
                                    device.Email, "", "", device.Subject, $"{device.Body}\r\n\r\n{device.Signature}", "", "", "", Helper._Settings.SmtpSettings.RequestDelivery, Helper._Settings.SmtpSettings.RequestReadReceipt);

                if ( emailResult == "OK")
                    return device.Email;
                else
                        throw new Exception(emailResult);

            }
            catch (Exception ex)
            {
                LogToDB(ex);
            }


            return "Chyba při odesílání emailu!";
        }

        /// <summary>
        /// Counts running processes with this process's name, the current one included, so a count
        /// above one means another copy is running; in that case a message is shown and the WPF
        /// application is told to shut down.
        /// </summary>
        public static void CheckIfSingleInstanceApplication()
        {
            var proc = Process.GetCurrentProcess();
            var count = Process.GetProcesses().Where(p => p.ProcessName == proc.ProcessName).Count();
            if (count > 1)
            {
                MessageBox.Show("Aplikace Relay Monitor je již spuštěna!");
                Application.Current.Shutdown();
            }
        }
        
    }
}
