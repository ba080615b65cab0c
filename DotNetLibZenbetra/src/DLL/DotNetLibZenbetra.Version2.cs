/*
 * Wraps mail sending, URL download, QR image output, e-mail format checks, Office-to-PDF
 * conversion and EET pass-through calls as static methods that take and return strings. Most
 * methods return "OK" or the fetched text on success. On an exception they return the text built
 * by the returnError overloads, which also write it to one log file, so callers must compare the
 * result with "OK" rather than catch. SendMail builds DotNetMailer objects from its arguments, can
 * zip a folder into a temporary attachment, and then picks one of two sending paths by port and
 * SSL flag. Each Office conversion opens its own application instance and closes it in a finally
 * block.
 */
namespace DLL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Mail;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Serialization;
    using Ionic.Zip;
    using System.Linq;
    using System.Drawing.Imaging;
    using ZXing;

    using Microsoft.Office.Interop.Word;

    using ExcelObj = Microsoft.Office.Interop.Excel.Application;
    using Microsoft.Office.Interop.Excel;

    using PowerPoint = Microsoft.Office.Interop.PowerPoint;

    using DotNetMailer;
    using EETRoutines;
    using System.Security.Cryptography.Xml;

    public class DotNetLibZenbetra
    {
        /// <summary>
        /// The path is relative, so the log file lands in the process's current working directory.
        /// File.WriteAllText in returnError replaces the file on every write, so it only ever holds
        /// the latest entry.
        /// </summary>
        private const string LOGPATH = "_err_dotnetlib.log";

        /// <summary>
        /// The constructor is private and every member is static, so outside code cannot create an
        /// instance and calls the methods on the type.
        /// </summary>
        private DotNetLibZenbetra()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns a fixed version string and touches no other state, so a successful call shows
        /// only that the assembly loaded and the method bound.
        /// </summary>
        public static string TestDll()
        {
            return "2.2.0.1";
        }


        /// <summary>
        /// Returns the response body as text. Any failure, including a non-success HTTP status,
        /// comes back as the returnError text instead, so a caller can tell the two apart only by
        /// the content.
        /// </summary>
        public static string GetDataFromURL(string url)
        {
            try
            {
                string webresult = string.Empty;
                using (HttpClient client = new HttpClient())
                {
                    // The setting is process-wide and is applied before the request is made, so it
                    // also governs later ServicePointManager-based connections in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // .Result blocks until the download ends. A failure arrives as an
                    // AggregateException whose own message is generic, so the useful detail is the
                    // InnerException that returnError logs.
                    webresult = client.GetStringAsync(url).Result;
                }
                return webresult;
            }
            catch (Exception ex)
            {
                return returnError( ex);
            }
        }

        /// <summary>
        /// Sends e-mail.
        /// </summary>
        /// <param name="testLog">Enable save test parameters to log</param>
        /// <param name="server">SMTP server</param>
        /// <param name="serverPort">IP SMTP port</param>
        /// <param name="defaultCredentials">If use default credintals true/false</param>
        /// <param name="enableSSL">Default all allow explicit SSL (starttls)</param>
        /// <param name="userName">Username SMTP</param>
        /// <param name="userPassword">Password user</param>
        /// <param name="fromEmail">Email from</param>
        /// <param name="fromName">Name from</param>
        /// <param name="replyToEmail">Email replyto</param>
        /// <param name="toList">Recipients email list: email1;email2;email3</param>
        /// <param name="toCCList">Recipients email CC List: email1;email2;email3</param>
        /// <param name="toBCCList">Recipients email BCC List: email1;email2;email3</param>
        /// <param name="subject">Email subject</param>
        /// <param name="body">Email body</param>
        /// <param name="attachedFiles">list of attached files like: filepath1;filepath2;filepath3</param>
        /// <param name="attachedFolderFilesZip">Folder path, if noot empty made .ZIP file and add to attachement</param>
        /// <param name="attachedFolderFilesZipPassword">Encription password, if empty no encription</param>
        /// <param name="requestDeliveryNotification">request notification of success delivery</param>
        /// <param name="requestReadReceipt">request notification when message read by recipient</param>
        /// <param name="serverTimeout">timeout in miliseconds</param>
        public static string SendMail(bool testLog,
                                      string server,
                                      int serverPort,
                                      bool defaultCredentials,
                                      int enableSSL,
                                      string userName,
                                      string userPassword,
                                      string fromEmail,
                                      string fromName,
                                      string replyToEmail,
                                      string toList,
                                      string toCCList,
                                      string toBCCList,
                                      string subject,
                                      string body,
                                      string attachedFiles,
                                      string attachedFolderFilesZip,
                                      string attachedFolderFilesZipPassword,
                                      bool requestDeliveryNotification,
                                      bool requestReadReceipt,
                                      int serverTimeout)
        {
            // The parameter snapshot is built before any parsing, so it is still available for the
            // log if building the addresses below throws. Both passwords are masked and
            // serverTimeout is left out. Null strings join as empty: testLog true, server "smtp",
            // port 25 gives ["True", "smtp", "25", ...].
            string testString = testLog ?
                "[\"" + string.Join("\", \"", new string[] { testLog.ToString(), server, serverPort.ToString(),
                                                             defaultCredentials.ToString(), enableSSL.ToString(),
                                                             userName, "*********", fromEmail, fromName, replyToEmail,
                                                             toList, toCCList, toBCCList, subject, body, attachedFiles,
                                                             attachedFolderFilesZip, "*********",
                                                             requestDeliveryNotification.ToString(), requestReadReceipt.ToString() })
                                                             + "\"]" : "";
            // Declared outside the try so that the finally block can still see and delete the
            // temporary zip after a failure.
            string tempZip = null;

            try
            {
                DotNetEmailAddress from = new DotNetEmailAddress(fromEmail, fromName);
                // A reply-to object is always created, even for an empty address. Both send paths
                // skip the Reply-To header when its email is empty.
                DotNetEmailAddress replyTo = new DotNetEmailAddress(replyToEmail, "");
                // getListOfEmails returns an empty list for null or empty input, so To, CC and BCC
                // are never null when they reach the send paths.
                List<DotNetEmailAddress> toEmails = getListOfEmails(toList);
                List<DotNetEmailAddress> toCCEmails = getListOfEmails(toCCList);
                List<DotNetEmailAddress> toBCCEmails = getListOfEmails(toBCCList);

                DotNetEmailSmtpClient smtpClient = new DotNetEmailSmtpClient();
                smtpClient.defaultCredentials = defaultCredentials;
                // Any positive value turns SSL on, and zero or a negative value turns it off; for
                // example, 2 gives true and 0 gives false.
                smtpClient.enableSSL = enableSSL > 0 ? true : false;
                smtpClient.server = server;
                smtpClient.serverPort = serverPort;
                smtpClient.userName = userName;
                smtpClient.userPassword = userPassword;
                smtpClient.serverTimeout = serverTimeout;

                DotNetMailer.Email email = new DotNetMailer.Email();
                // The list is created here, even when no files are named, so the zip step below
                // can append to it.
                email.AttachedFiles = new List<string>();
                if (!string.IsNullOrEmpty(attachedFiles))
                {
                    // Splits on ';', drops blank or whitespace-only segments and trims the rest,
                    // so "a.txt; ;b.txt" yields "a.txt" and "b.txt".
                    foreach (string attachedFile in attachedFiles.Split(';').Where(f => !string.IsNullOrWhiteSpace(f)))
                    {
                        email.AttachedFiles.Add(attachedFile.Trim());
                    }
                }
                email.AttachedFolderFilesZip = attachedFolderFilesZip;
                email.AttachedFolderFilesZipPassword = attachedFolderFilesZipPassword;
                email.Body = body;
                email.From = from;
                email.ReplyTo = replyTo;
                email.SmtpClient = smtpClient;
                email.Subject = subject;
                email.To = toEmails;
                email.ToBCC = toBCCEmails;
                email.ToCC = toCCEmails;
                email.RequestDeliveryNotification = requestDeliveryNotification;
                email.RequestReadReceipt = requestReadReceipt;

                // Rebuilt from the populated smtpClient and email objects, so on success the test
                // log shows the values as they were assigned, with passwords still masked.
                testString = testLog ?
                "[\"" + string.Join("\", \"", new string[] { testLog.ToString(),
                                                             smtpClient.server, smtpClient.serverPort.ToString(),
                                                             smtpClient.defaultCredentials.ToString(), smtpClient.enableSSL.ToString(),
                                                             smtpClient.userName, "*********", email.From.email, email.From.name, email.ReplyTo.email,
                                                             toList, toCCList, toBCCList, email.Subject, email.Body, attachedFiles,
                                                             attachedFolderFilesZip, "*********",
                                                             requestDeliveryNotification.ToString(), requestReadReceipt.ToString() })
                                                             + "\"]" : "";

                if (!string.IsNullOrEmpty(email.AttachedFolderFilesZip))
                {
                    // Removes one trailing backslash, so the LastIndexOf below finds the folder's
                    // own name: "C:\data\" becomes "C:\data" and the zip is named after "data".
                    // Without this, the name part would be empty.
                    if (email.AttachedFolderFilesZip.LastIndexOf("\\") == email.AttachedFolderFilesZip.Length - 1)
                    {
                        email.AttachedFolderFilesZip = email.AttachedFolderFilesZip.Substring(0, email.AttachedFolderFilesZip.Length - 1);
                    }

                    using (ZipFile zip = new ZipFile())
                    {
                        // The password is set before AddDirectory because DotNetZip applies it to
                        // entries added after it is set; an empty password leaves the zip
                        // unencrypted.
                        if (!string.IsNullOrEmpty(email.AttachedFolderFilesZipPassword))
                        {
                            zip.Password = email.AttachedFolderFilesZipPassword;
                        }

                        // The temporary file name is built from the temp directory, the folder's
                        // last path segment and a time stamp.
                        tempZip = string.Format("{0}\\{1}_{2}.zip", Path.GetTempPath(), email.AttachedFolderFilesZip.Substring(email.AttachedFolderFilesZip.LastIndexOf("\\") + 1), DateTime.Now.ToString("yyMMhhmmssff"));

                        zip.AddDirectory(email.AttachedFolderFilesZip);
                        zip.Save(tempZip);
                        // The zip is appended after any explicitly listed files, so it is the last
                        // attachment.
                        email.AttachedFiles.Add(tempZip);
                    }
                }

                // Port 465 with SSL needs a TLS connection from the first byte, which
                // System.Net.Mail.SmtpClient does not open, so that case goes through
                // System.Web.Mail. Port 587 with SSL uses the other path with STARTTLS. Port 465
                // with SSL off is sent there as plain SMTP.
                if (email.SmtpClient.serverPort == 465 && email.SmtpClient.enableSSL == true)
                {
                    SmtpSendUsingImplicitSSL(email);
                }
                else
                {
                    SmtpSendUsingNonOrExplicitSSL(email);
                }

                // In test mode a successful send also writes the parameter snapshot to the log.
                // The returned text is discarded, so the method still returns "OK".
                if (testLog)
                    returnError(testString);

            }
            catch (Exception ex)
            {
                // Returns the snapshot followed by the exception details. When testLog is false
                // the prefix is empty and only the exception details follow.
                return returnError(testString, ex);
            }
            finally
            {
                // Runs on both success and failure, after the send or the exception and before the
                // method returns, so the temporary zip does not outlive the call.
                if (!string.IsNullOrEmpty(tempZip))
                {
                    if (File.Exists(tempZip))
                    {
                        File.Delete(tempZip);
                    }
                }
            }

            return "OK";
        }

        /// <summary>
        /// Builds a System.Net.Mail message from the DotNetMailer object. With EnableSsl set, this
        /// client upgrades the connection with STARTTLS rather than opening it encrypted.
        /// </summary>
        private static void SmtpSendUsingNonOrExplicitSSL(DotNetMailer.Email emailToSend)
        {
            using (System.Net.Mail.MailMessage email = new System.Net.Mail.MailMessage())
            {
                email.From = new System.Net.Mail.MailAddress(emailToSend.From.email, emailToSend.From.name);

                if (emailToSend.ReplyTo != null && !string.IsNullOrEmpty(emailToSend.ReplyTo.email))
                {
                    // The ReplyTo object is always non-null when called from SendMail. An empty
                    // replyToEmail leaves Reply-To out, as on the implicit-SSL path.
                    email.ReplyTo = new MailAddress(emailToSend.ReplyTo.email);
                }

                // To is not null-checked; from SendMail it is always a list, possibly empty.
                // MailAddress throws FormatException on a malformed address, and SendMail catches
                // and logs it. An empty name means no display name.
                foreach (DotNetEmailAddress to in emailToSend.To)
                {
                    email.To.Add(new MailAddress(to.email, to.name));
                }

                // From SendMail these lists are never null; the checks only matter for other
                // callers.
                if (emailToSend.ToCC != null)
                {
                    foreach (DotNetEmailAddress ToCC in emailToSend.ToCC)
                    {
                        email.CC.Add(new MailAddress(ToCC.email, ToCC.name));
                    }
                }

                if (emailToSend.ToBCC != null)
                {
                    foreach (DotNetEmailAddress ToBCC in emailToSend.ToBCC)
                    {
                        email.Bcc.Add(new MailAddress(ToBCC.email, ToBCC.name));
                    }
                }

                email.Subject = emailToSend.Subject;
                email.Body = emailToSend.Body;

                using SmtpClient smtpClient = new SmtpClient();
                // smtpClient is a using declaration, so it is disposed at the end of the enclosing
                // block, after Send.
                smtpClient.Host = emailToSend.SmtpClient.server;
                smtpClient.Port = emailToSend.SmtpClient.serverPort;
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.UseDefaultCredentials = emailToSend.SmtpClient.defaultCredentials;
                smtpClient.EnableSsl = emailToSend.SmtpClient.enableSSL;
                // Only a positive timeout is applied; 0 or a negative value keeps SmtpClient's
                // default.
                if (emailToSend.SmtpClient.serverTimeout > 0)
                {
                    smtpClient.Timeout = emailToSend.SmtpClient.serverTimeout;
                }

                // Credentials are attached only when default credentials are off and a user name
                // was given. An empty user name is not null, so it still produces a
                // NetworkCredential.
                if ((!smtpClient.UseDefaultCredentials) && (emailToSend.SmtpClient.userName != null))
                {
                    smtpClient.Credentials = new NetworkCredential(emailToSend.SmtpClient.userName, emailToSend.SmtpClient.userPassword);
                }

                foreach (string attachedFile in emailToSend.AttachedFiles)
                {
                    // Every attachment gets the generic octet-stream type whatever its extension.
                    // The constructor opens the file, so a missing path throws here. Name keeps
                    // only the file name so the local directory is not sent, and the UTF-8 name
                    // encoding carries non-ASCII file names.
                    System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(attachedFile, "application/octet-stream");
                    attachment.Name = Path.GetFileName(attachedFile);
                    attachment.NameEncoding = Encoding.UTF8;
                    email.Attachments.Add(attachment);
                }

                // Asks the server for delivery status notices on success, failure and delay; this
                // works only if the server supports that extension.
                if (emailToSend.RequestDeliveryNotification)
                {
                    email.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess
                                                        | DeliveryNotificationOptions.OnFailure
                                                        | DeliveryNotificationOptions.Delay;
                }

                if (emailToSend.RequestReadReceipt)
                {
                    // The read-receipt request is addressed to the sender's plain address, without
                    // the display name.
                    email.Headers.Add("Disposition-Notification-To", email.From.Address);
                }

                // UTF-8 header encoding lets a non-ASCII subject and display names pass through.
                email.HeadersEncoding = Encoding.UTF8;

                smtpClient.Send(email);
            }
        }

        /// <summary>
        /// Sends through System.Web.Mail configuration fields, which can open an SSL connection
        /// from the start on the given port.
        /// </summary>
        private static void SmtpSendUsingImplicitSSL(DotNetMailer.Email emailToSend)
        {
            System.Web.Mail.MailMessage email = new System.Web.Mail.MailMessage();
            // These fields set server, port, send method, authentication, credentials and SSL.
            // Credentials are always supplied on this path and defaultCredentials is never
            // consulted, unlike the other path.
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", emailToSend.SmtpClient.server);
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", emailToSend.SmtpClient.serverPort);
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", "2");
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", emailToSend.SmtpClient.userName);
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", emailToSend.SmtpClient.userPassword);
            email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "true");

            // Gives "name" <address> when a name is present and the bare address otherwise.
            email.From = getMailWithName(emailToSend.From);

            // Only addresses are collected and names are dropped. Two recipients give "a;b", and
            // an empty list gives an empty string.
            List<string> toss = new List<string>();
            foreach (DotNetEmailAddress to in emailToSend.To)
            {
                toss.Add(to.email);
            }
            email.To = string.Join(";", toss);

            List<string> CCss = new List<string>();
            // Not null-checked; from SendMail, CC and BCC are always lists, possibly empty.
            foreach (DotNetEmailAddress ToCC in emailToSend.ToCC)
            {
                CCss.Add(ToCC.email);
            }
            email.Cc = string.Join(";", CCss);

            List<string> BCCss = new List<string>();
            foreach (DotNetEmailAddress ToBCC in emailToSend.ToBCC)
            {
                BCCss.Add(ToBCC.email);
            }
            email.Bcc = string.Join(";", BCCss);

            email.Subject = emailToSend.Subject;
            // The body is sent as plain text in UTF-8, whatever the body contains.
            email.BodyFormat = System.Web.Mail.MailFormat.Text;
            email.Body = emailToSend.Body;
            email.BodyEncoding = Encoding.UTF8;

            // From SendMail the reply-to name is always empty, so the header carries only the bare
            // address.
            if (!string.IsNullOrEmpty(emailToSend.ReplyTo.email))
            {
                email.Headers.Add("Reply-To", getMailWithName(emailToSend.ReplyTo));
            }

            // Each MailAttachment is created from its file path as given.
            if (emailToSend.AttachedFiles.Count > 0)
            {
                foreach (string attachedFile in emailToSend.AttachedFiles)
                {
                    System.Web.Mail.MailAttachment attachments = new System.Web.Mail.MailAttachment(attachedFile);
                    email.Attachments.Add(attachments);
                }
            }

            if (emailToSend.RequestReadReceipt)
            {
                // email.From already holds the display-name form, so the receipt header uses it
                // with the name.
                email.Headers.Add("Disposition-Notification-To", email.From);
            }

            // SmtpServer is a static property, so this value is shared process-wide by every call
            // that uses System.Web.Mail.
            System.Web.Mail.SmtpMail.SmtpServer = string.Format("{0}:{1}", emailToSend.SmtpClient.server, emailToSend.SmtpClient.serverPort);
            System.Web.Mail.SmtpMail.Send(email);

        }

        /// <summary>
        /// Joins the seven values after fixed key labels, separated by '*', and passes the text to
        /// GenerateQRCode. Values are inserted verbatim: aCC "X" and aM "100" give
        /// "SPD*1.0*ACC:X*AM:100*CC:...". The image is written as JPEG, because that is the format
        /// GenerateQRCode saves in.
        /// </summary>
        public static string GenerateSPDQRCode(string aCC, string aM, string cC, string mSG, string xVS, string xSS, string xCS, int outputPNGFFileSize, string outputPNGFilePath)
        {
            SPD sPD = new SPD(aCC, aM, cC, mSG, xVS, xSS, xCS);

            return GenerateQRCode($"SPD*1.0*ACC:{aCC}*AM:{aM}*CC:{cC}*MSG:{mSG}*XVS:{xVS}*XSS:{xSS}*XCS:{xCS}", outputPNGFFileSize, outputPNGFilePath);
        }

        /// <summary>
        /// Renders the text as a square QR code with both sides set to the given size and saves it
        /// as JPEG, whatever extension the path has. Text too long for a QR code, or a path that
        /// cannot be written, throws and is returned through returnError.
        /// </summary>
        public static string GenerateQRCode(string textToConvert, int outputJPGFFileSize, string outputJPGFilePath)
        {
            try
            {
                var barcodeFormat = BarcodeFormat.QR_CODE;
                ImageFormat imageFormat = ImageFormat.Jpeg;
                var outputImagePath = outputJPGFilePath;
                var height = outputJPGFFileSize;
                var width = outputJPGFFileSize;

                var qrWriter = new BarcodeWriter
                {
                    Format = barcodeFormat,
                    Options = new ZXing.Common.EncodingOptions
                    {
                        Height = height,
                        Width = width,
                    },

                };

                // The using declaration disposes the bitmap when the method's try block ends,
                // after Save has written the file.
                using var result = qrWriter.Write(textToConvert);

                result.Save(outputImagePath, imageFormat);
            }
            catch (Exception e)
            {
                return returnError(e);
            }
            return "OK";
        }

        /// <summary>
        /// Returns "OK" on a match and a fixed message otherwise, and that message is not logged. A
        /// null input makes Regex.IsMatch throw, and that case goes through returnError.
        /// </summary>
        public static string IsValidEmail(string emailIn)
        {
            bool valid = false;
            try
            {
                // Two dots in a row in the local part fail on the (?!\.) lookahead. A local part
                // must start and end with a letter or digit. The domain is either dotted labels
                // ending in 2 to 6 letters or a bracketed IPv4-style address.
                valid = Regex.IsMatch(emailIn, @"^(?(\"")(\"".+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$");
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }

            if (valid)
            {
                return "OK";
            }
            else
            {
                return "Email format not valid";
            }
        }

        /// <summary>
        /// Starts a separate Word instance, opens the file, exports it to PDF and then closes both
        /// without saving. The return inside catch still runs finally, so Word is quit on failure
        /// too.
        /// </summary>
        public static string ConvertWordToPdf(string inputFile, string outputFileName)
        {
            var wordApplication = new Microsoft.Office.Interop.Word.Application();
            var wordDocument = (Microsoft.Office.Interop.Word.Document)null;

            object pathToSave = inputFile;

            try
            {

                wordDocument = wordApplication.Documents.Open(pathToSave,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing);

                // Exports the whole document as PDF optimized for print, without opening it
                // afterwards and without bookmarks. Because the range is the whole document, the
                // 1, 1 page bounds do not restrict it.
                wordDocument.ExportAsFixedFormat(outputFileName,
                         WdExportFormat.wdExportFormatPDF,
                         false,
                         WdExportOptimizeFor.wdExportOptimizeForPrint,
                         WdExportRange.wdExportAllDocument, 1, 1,
                         WdExportItem.wdExportDocumentContent,
                         false, true,
                         WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                         true, true, false,
                         Type.Missing);
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }
            finally
            {
                if (wordDocument != null)
                {
                    wordDocument.Close(WdSaveOptions.wdDoNotSaveChanges, Type.Missing, Type.Missing);
                }

                if (wordApplication != null)
                {
                    wordApplication.Quit(WdSaveOptions.wdDoNotSaveChanges, Type.Missing, Type.Missing);
                    wordApplication = null;
                }
            }

            return "OK";
        }

        /// <summary>
        /// The Excel path releases each COM object in turn (workbook, Workbooks collection,
        /// application) so that no reference keeps the hidden Excel process alive after the call.
        /// </summary>
        public static string ConvertExcelToPdf(string inputFile, string outputFileName)
        {
            var excelApplication = new ExcelObj();
            excelApplication.Visible = false;
            var excelDocument = (Microsoft.Office.Interop.Excel._Workbook)null;
            var workbook = (Workbooks)null;

            try
            {
                workbook = excelApplication.Workbooks;

                excelDocument = workbook.Open(inputFile, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing);

                // Writes standard-quality PDF with document properties included and print areas
                // ignored, and does not open the file afterwards.
                excelDocument.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF, outputFileName, XlFixedFormatQuality.xlQualityStandard, true, true, Type.Missing, Type.Missing, false);
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }
            finally
            {
                if (excelDocument != null)
                {
                    excelDocument.Close(XlSaveAction.xlDoNotSaveChanges);

                    // FinalReleaseComObject drops the wrapper's reference count to zero and
                    // returns the remaining count, so the loop ends after the first call that
                    // reports 0.
                    while (System.Runtime.InteropServices.Marshal.FinalReleaseComObject(excelDocument) != 0) { }

                    excelDocument = null;
                }

                if (workbook != null)
                {
                    // Closes any workbooks still open in the collection before it is released.
                    workbook.Close();

                    while (System.Runtime.InteropServices.Marshal.FinalReleaseComObject(workbook) != 0) { }

                    workbook = null;
                }

                if (excelApplication != null)
                {
                    // Quit runs before the wrapper is released so that Excel shuts down instead of
                    // staying open without a window.
                    excelApplication.Quit();
                    excelApplication.Application.Quit();

                    while (System.Runtime.InteropServices.Marshal.FinalReleaseComObject(excelApplication) != 0) { }

                    excelApplication = null;
                }
            }

            return "OK";
        }

        /// <summary>
        /// Opens the presentation without a window and not read-only. It then exports all slides to
        /// PDF with screen intent and releases the presentation and the application in finally.
        /// </summary>
        public static string ConvertPowerPointToPdf(string inputFile, string outputFileName)
        {
            PowerPoint.Application powerpoint = new PowerPoint.Application();
            PowerPoint._Presentation pptpresentation = (PowerPoint._Presentation)null;

            try
            {
                pptpresentation = powerpoint.Presentations.Open(inputFile,
                    Microsoft.Office.Core.MsoTriState.msoFalse,
                    Microsoft.Office.Core.MsoTriState.msoFalse,
                    Microsoft.Office.Core.MsoTriState.msoFalse);

                pptpresentation.ExportAsFixedFormat(outputFileName,
                    PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF,
                    PowerPoint.PpFixedFormatIntent.ppFixedFormatIntentScreen,
                    Microsoft.Office.Core.MsoTriState.msoFalse,
                    PowerPoint.PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
                    PowerPoint.PpPrintOutputType.ppPrintOutputSlides,
                    Microsoft.Office.Core.MsoTriState.msoFalse,
                    null,
                    PowerPoint.PpPrintRangeType.ppPrintAll,
                    string.Empty, false, true, true, true, false,
                    Type.Missing);
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }
            finally
            {
                if (pptpresentation != null)
                {
                    pptpresentation.Close();
                    // Unlike the Excel path, each PowerPoint wrapper is released with a single
                    // ReleaseComObject call.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pptpresentation);
                    pptpresentation = null;
                }

                if (powerpoint != null)
                {
                    powerpoint.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(powerpoint);
                    powerpoint = null;
                }
            }

            return "OK";
        }

        /// <summary>
        /// Forwards every argument unchanged and in the same order, and returns whatever
        /// EET.OdesliTrzbu returns. There is no try/catch here, so anything it throws reaches the
        /// caller.
        /// </summary>
        public static string SendPayment(string eetUrl,                  // START EET
                                         string timeout,
                                         string saveXMLsTo,
                                         string certThumbprint,
                                         string overeni,
                                         string prvnizaslani,
                                         string dic_popl,
                                         string id_provoz,
                                         string id_pokl,
                                         string rezim,
                                         string porad_cis,
                                         string dat_trzby,
                                         string celk_trzba,
                                         string zakl_nepodl_dph,
                                         string zakl_dan1,
                                         string dan1,
                                         string zakl_dan2,
                                         string dan2,
                                         string zakl_dan3,
                                         string dan3,
                                         string cest_sluz,
                                         string pouzit_zboz1,
                                         string pouzit_zboz2,
                                         string pouzit_zboz3,
                                         string urceno_cerp_zuct,
                                         string cerp_zuct)
        {
            return EET.OdesliTrzbu(eetUrl,
                                 timeout,
                                 saveXMLsTo,
                                 certThumbprint,
                                 overeni,
                                 prvnizaslani,
                                 dic_popl,
                                 id_provoz,
                                 id_pokl,
                                 rezim,
                                 porad_cis,
                                 dat_trzby,
                                 celk_trzba,
                                 zakl_nepodl_dph,
                                 zakl_dan1,
                                 dan1,
                                 zakl_dan2,
                                 dan2,
                                 zakl_dan3,
                                 dan3,
                                 cest_sluz,
                                 pouzit_zboz1,
                                 pouzit_zboz2,
                                 pouzit_zboz3,
                                 urceno_cerp_zuct,
                                 cerp_zuct);
        }

        /// <summary>
        /// Returns EET's result directly, without a try/catch or logging.
        /// </summary>
        public static string GetUserCertificatesFromPersonalStore()
        {
            return EET.GetListOfCertificatesFromUserPersonalStore();
        }

        /// <summary>
        /// With an exception, the log text is the prefix, a blank line (NewLine appears twice via
        /// {1}{1}), the local time, the message, the inner exception and the stack trace, separated
        /// by dashed markers. Without one, it is just the prefix. If writing the log throws, that
        /// exception leaves the calling catch block.
        /// </summary>
        private static string returnError(string exStr, Exception ex)
        {
            string exString = ex != null ? string.Format("{0} {1}{1} {2} -------------- {3} -------------- {4} -------------- {5}",
                                        exStr, Environment.NewLine, DateTime.Now, ex.Message, ex.InnerException, ex.StackTrace)
                                        : exStr;
            File.WriteAllText(LOGPATH, exString);
            return exString;
        }

        private static string returnError(string exStr)
        {
            // Used by SendMail to write the test snapshot when nothing failed.
            return returnError(exStr, (Exception)null);
        }

        private static string returnError(Exception ex)
        {
            // Used where there is no parameter snapshot, so the log text starts straight with the
            // exception details.
            return returnError("", ex);
        }

        /// <summary>
        /// "a; b;" yields two entries, "a" and "b", each with an empty name and with surrounding
        /// spaces trimmed.
        /// </summary>
        private static List<DotNetEmailAddress> getListOfEmails(string emails)
        {
            List<DotNetEmailAddress> toEmail = new List<DotNetEmailAddress>();

            if (!string.IsNullOrEmpty(emails))
            {
                // Blank segments, such as one after a trailing ';', are skipped.
                foreach (string email in emails.Split(';').Where(e => !string.IsNullOrWhiteSpace(e)))
                {
                    toEmail.Add(new DotNetEmailAddress(email.Trim(), ""));
                }
            }

            return toEmail;
        }

        /// <summary>
        /// Builds the header form used on the System.Web.Mail path: a name "N" with address "x"
        /// gives "N" &lt;x&gt;, and an empty name gives just x.
        /// </summary>
        private static string getMailWithName(DotNetEmailAddress mailAddress)
        {
            if (!string.IsNullOrEmpty(mailAddress.name))
            {
                return string.Format("\"{0}\" <{1}>", mailAddress.name, mailAddress.email);
            }
            else
            {
                return mailAddress.email;
            }
        }
    }
}
