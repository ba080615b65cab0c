/*
 * Exposes a set of static entry points that each return a string: sending SMTP mail with
 * attachments and an optional zipped folder, downloading text or a camera image over HTTP, writing
 * QR code images (including SPD payment strings), checking email format, converting Office
 * documents to PDF through COM interop, and forwarding calls to the EET and VetraSkalapp
 * libraries. Most entry points catch every exception and return the text built by returnError,
 * which also overwrites a log file, so callers treat the literal "OK" (or the returned data) as
 * success. On the mail path, SendMail fills a DotNetMailer.Email, may zip a folder into the temp
 * directory, and then picks one of two senders. Both senders build the message through
 * BuildMailMessage. The temporary zip is deleted in a finally block once sending ends.
 */
using DotNetMailer;
using VetraSkalappAPI;
using EETRoutines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Mail;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
//*** Convert office...
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using System.Deployment.Application;
using Ionic.Zip;
using System.IO;

namespace DLL
{
    /// <summary>
    /// Holds only static members; the private constructor stops outside code from creating
    /// instances.
    /// </summary>
    public class DotNetLibZenbetra
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current directory. returnError
        /// overwrites this file on every call, so it keeps only the latest entry.
        /// </summary>
        const string LOGPATH = "_err_dotnetlib.log";

        private DotNetLibZenbetra()
        {
            //podpora pro TLS 1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns a fixed string and touches no other state, so a successful call shows the host
        /// could load and bind the assembly.
        /// </summary>
        public static string TestDll()
        {
            return "3.1.0.0";
        }

        /// <summary>
        /// Returns the CSV text from VetraSkalapp unchanged. If that call throws, the exception
        /// details built by returnError are returned instead.
        /// </summary>
        public static string GetVetraSkalappCSV(string uri, string key, string secret, int getLastRecordsFromMinutes)
        {

            string ret = "Chyba při získávání dat";

            try
            {
                ret = VetraSkalappAPI.VetraSkalapp.GetVetraSkalappRequestCSV(uri, key, secret, getLastRecordsFromMinutes);
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }

            return ret;
        }


        #region NETWORK ****************************************************************************

        /// <summary>
        /// Runs the async download on the thread pool and blocks until it ends.
        /// GetDataFromURLDigest catches its own exceptions, so Result yields "OK", the Czech
        /// save-failure message, or error text rather than throwing.
        /// </summary>
        public static string SaveDataFromURL(string imageUrl, string saveToFile, string userName, string userPassword)
        {
            Task<string> task = System.Threading.Tasks.Task.Run(() => GetDataFromURLDigest(imageUrl, saveToFile, userName, userPassword));
            task.Wait();

            return task.Result;
        }

        /// <summary>
        /// Downloads a URL as text. Because the call blocks on .Result, a failure arrives as an
        /// AggregateException; its generic message is logged, and the real cause appears in the
        /// InnerException part of returnError's text.
        /// </summary>
        public static string GetDataFromURL(string url)
        {
            try
            {
                string data = string.Empty;
                using (var client = new HttpClient())
                {
                    //podpora pro TLS 1.2
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    //download
                    data = client.GetStringAsync(url).Result;
                }

                return data;
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }
        }


        #endregion NETWORK


        #region SEND MAIL ****************************************************************************
        /// <summary>
        /// The address lists are semicolon-separated. enableSSL acts as a mode number: 0 means
        /// plain, 1 means SmtpClient.EnableSsl (STARTTLS), 2 means implicit TLS, and 3 is handled
        /// like 1 unless the port is 465. serverTimeout 0 keeps each sender's default. Returns "OK"
        /// or error text.
        /// </summary>
        public static string SendMail(bool testLog, string server, int serverPort, bool defaultCredentials, int enableSSL, string userName, string userPassword, string fromEmail, string fromName, string replyToEmail
                                        , string toList, string toCCList, string toBCCList, string subject, string body
                                        , string attachedFiles, string attachedFolderFilesZip, string attachedFolderFilesZipPassword
                                        , bool requestDeliveryNotification, bool requestReadReceipt, int serverTimeout = 0)
        {
            // Built before the try so that a failure while the message is being assembled still
            // logs the caller's raw arguments. Both passwords are masked. String.Join renders null
            // arguments as empty strings.
            string testString = testLog ? "[" + "\"" + String.Join("\", \"", new string[] { testLog.ToString(),
                                                                                            server,
                                                                                            serverPort.ToString(),
                                                                                            defaultCredentials.ToString(),
                                                                                            enableSSL.ToString(),
                                                                                            userName,
                                                                                            "*********",
                                                                                            fromEmail,
                                                                                            fromName,
                                                                                            replyToEmail,
                                                                                            toList,
                                                                                            toCCList,
                                                                                            toBCCList,
                                                                                            subject,
                                                                                            body,
                                                                                            attachedFiles,
                                                                                            attachedFolderFilesZip,
                                                                                            "*********",
                                                                                            requestDeliveryNotification.ToString(),
                                                                                            requestReadReceipt.ToString()
                                                                                          }) + "\"" + "]" : "";
            // Declared outside the try so the finally block can delete the temporary zip whether
            // sending succeeded or failed.
            string zipFile = null;
            try
            {
                // An empty fromName gives a bare sender address.
                DotNetEmailAddress dotFrom = new DotNetEmailAddress(fromEmail, fromName);
                //ReplyTo muze byt prazdny => pak da se do mailu From
                DotNetEmailAddress dotReplyTo = new DotNetEmailAddress(string.IsNullOrEmpty(replyToEmail) ? fromEmail : replyToEmail, "");

                // getListOfEmails returns an empty list, never null, for null or empty input, so
                // later loops over To/CC/BCC need no null check here.
                List<DotNetEmailAddress> dotTo = getListOfEmails(toList);
                List<DotNetEmailAddress> dotToCC = getListOfEmails(toCCList);
                List<DotNetEmailAddress> dotToBCC = getListOfEmails(toBCCList);

                DotNetEmailSmtpClient dotSmtpClient = new DotNetEmailSmtpClient();
                dotSmtpClient.defaultCredentials = defaultCredentials;
                // Any nonzero mode turns SSL on, while sslMode keeps the exact number for routing.
                // For example, mode 3 gives enableSSL true and sslMode 3, which goes through
                // SmtpClient with EnableSsl unless the port is 465.
                dotSmtpClient.enableSSL = enableSSL > 0;
                dotSmtpClient.sslMode = enableSSL;
                dotSmtpClient.server = server;
                dotSmtpClient.serverPort = serverPort;
                dotSmtpClient.userName = userName;
                dotSmtpClient.userPassword = userPassword;
                dotSmtpClient.serverTimeout = serverTimeout;

                //parse params
                DotNetMailer.Email myMail = new DotNetMailer.Email();
                // Always created, even when no files are given, so the zip can be appended later
                // and BuildMailMessage can enumerate it safely.
                myMail.AttachedFiles = new List<string>();
                if (!string.IsNullOrEmpty(attachedFiles))
                {
                    // Entries are trimmed and blank ones are skipped, e.g. "a.pdf; " yields
                    // "a.pdf" alone.
                    string[] splitAttachedFiles = attachedFiles.Split(';');
                    foreach (string attachFile in splitAttachedFiles.Where(f => !string.IsNullOrWhiteSpace(f)))
                        myMail.AttachedFiles.Add(attachFile.Trim());
                }
                myMail.AttachedFolderFilesZip = attachedFolderFilesZip;
                myMail.AttachedFolderFilesZipPassword = attachedFolderFilesZipPassword;
                myMail.Body = body;
                myMail.From = dotFrom;
                myMail.ReplyTo = dotReplyTo;
                myMail.SmtpClient = dotSmtpClient;
                myMail.Subject = subject;
                myMail.To = dotTo;
                myMail.ToBCC = dotToBCC;
                myMail.ToCC = dotToCC;
                myMail.RequestDeliveryNotification = requestDeliveryNotification;
                myMail.RequestReadReceipt = requestReadReceipt;


                // Rebuilt from the populated Email so the log shows the effective values, for
                // example a ReplyTo that has fallen back to fromEmail.
                testString = testLog ? ("[" + "\"" + String.Join("\", \"", new string[] { testLog.ToString(),
                                                                                           myMail.SmtpClient.server,
                                                                                           myMail.SmtpClient.serverPort.ToString(),
                                                                                           myMail.SmtpClient.defaultCredentials.ToString(),
                                                                                           myMail.SmtpClient.enableSSL.ToString(),
                                                                                           myMail.SmtpClient.userName,
                                                                                           "*********",
                                                                                           myMail.From.email,
                                                                                           myMail.From.name,
                                                                                           myMail.ReplyTo.email,
                                                                                           toList,
                                                                                           toCCList,
                                                                                           toBCCList,
                                                                                           myMail.Subject,
                                                                                           myMail.Body,
                                                                                           attachedFiles,
                                                                                           attachedFolderFilesZip,
                                                                                           "*********",
                                                                                           requestDeliveryNotification.ToString(),
                                                                                           requestReadReceipt.ToString()
                                                                                          }) + "\"" + "]") : "";

                //[OPTION] vytvor z "AttachedFolderFilesZip" zip soubor a pouzij v attachedFiles
                if (!string.IsNullOrEmpty(myMail.AttachedFolderFilesZip))
                {
                    //pokud je nakonci lomitko, tak ho odstran (jinak budes mit corner cases ve jmene zipu)
                    if (myMail.AttachedFolderFilesZip.LastIndexOf(Path.DirectorySeparatorChar) == (myMail.AttachedFolderFilesZip.Length - 1))
                        myMail.AttachedFolderFilesZip = myMail.AttachedFolderFilesZip.Substring(0, myMail.AttachedFolderFilesZip.Length - 1);

                    // In DotNetZip, a password set on ZipFile applies to entries added after it is
                    // set, so it has to come before AddDirectory.
                    using (ZipFile zip = new ZipFile())
                    {
                        if (!string.IsNullOrEmpty(myMail.AttachedFolderFilesZipPassword))
                            zip.Password = myMail.AttachedFolderFilesZipPassword;

                        // Names the archive after the last folder segment plus a timestamp, inside
                        // the temp directory. For example, C:\data\reports becomes
                        // reports_<stamp>.zip. Without the trailing-separator trim above,
                        // C:\data\reports\ would give an empty segment and a name like
                        // _<stamp>.zip.
                        zipFile = $"{Path.GetTempPath()}{Path.DirectorySeparatorChar}{(myMail.AttachedFolderFilesZip.Substring(myMail.AttachedFolderFilesZip.LastIndexOf(Path.DirectorySeparatorChar) + 1))}_{(DateTime.Now.ToString("yyMMhhmmssff"))}.zip";

                        // Adds the folder's files to the archive. An empty folder still produces a
                        // valid, empty zip.
                        zip.AddDirectory(myMail.AttachedFolderFilesZip);

                        // The file has to stay on disk until sending finishes, because the
                        // attachment is read from this path. The finally block removes it
                        // afterwards.
                        zip.Save(zipFile);
                        myMail.AttachedFiles.Add(zipFile);
                    }
                }

                //posilame pres
                // 1 (0) - nestoji za nic, posle jako by neexistovalo
                // 2 (1) - pouzij EnableSSL (System.Net.Mail lib)   => START TLS
                // 2 (2) - workaround implementace pres explicitni TLS (vzdy pres TLS 1.2)    => IMPLICIT TLS
                // 3 (3) - pouzij SslStream za ucelem podpory stary verze TLS (bez EnableSSL)  => START TLS
                if (myMail.SmtpClient.sslMode == 2 || (myMail.SmtpClient.enableSSL && myMail.SmtpClient.serverPort == 465))
                {
                    SmtpSendUsingImplicitTls(myMail);
                }
                else
                {
                    SmtpSendUsingNonOrExplicitSSL(myMail);
                }

                // On success with testLog set, the parameter snapshot is still written to the log
                // file. The returned text is discarded and "OK" is returned.
                if (testLog)
                    returnError(testString);

                return "OK";
            }
            catch (Exception ex)
            {
                // The snapshot is placed ahead of the exception details, so the log shows which
                // arguments failed.
                return returnError(testString, ex);
            }
            finally
            {
                //[OPTION] zip soubor slozky v attachedFiles
                if (!string.IsNullOrEmpty(zipFile) && File.Exists(zipFile))
                    File.Delete(zipFile);
            }
        }


        /// <summary>
        /// Maps the DotNetMailer Email onto a System.Net.Mail MailMessage. The caller owns and
        /// disposes the result. If any step throws, the partly built message is disposed, releasing
        /// file handles of attachments already opened, and the exception is rethrown. To is
        /// enumerated without a null check, so it must be non-null; SendMail always supplies a
        /// list.
        /// </summary>
        private static MailMessage BuildMailMessage(DotNetMailer.Email emailToSend)
        {
            MailMessage mail = new MailMessage();
            try
            {

                // The display name is applied to From; ReplyTo below is added with its address
                // only.
                mail.From = new MailAddress(emailToSend.From.email, emailToSend.From.name);
                if (emailToSend.ReplyTo != null)
                    mail.ReplyToList.Add(new MailAddress(emailToSend.ReplyTo.email));

                foreach (DotNetEmailAddress eml in emailToSend.To)
                {
                    mail.To.Add(new MailAddress(eml.email, eml.name));
                }

                if (emailToSend.ToCC != null)
                {
                    foreach (DotNetEmailAddress eml in emailToSend.ToCC)
                    {
                        mail.CC.Add(new MailAddress(eml.email, eml.name));
                    }
                }
                if (emailToSend.ToBCC != null)
                {
                    foreach (DotNetEmailAddress eml in emailToSend.ToBCC)
                    {
                        mail.Bcc.Add(new MailAddress(eml.email, eml.name));
                    }
                }

                mail.Subject = emailToSend.Subject;
                mail.Body = emailToSend.Body;

                foreach (string attachedFile in emailToSend.AttachedFiles)
                {
                    //zmeni content type na "application/octet-stream", ktery umoni prohledavatelne nazvy (gmail split na mezerach atd.)
                    Attachment attPart = new Attachment(attachedFile, "application/octet-stream");
                    // Only the file name is sent as the attachment name, so the local directory
                    // path does not reach recipients. The UTF-8 name encoding keeps non-ASCII file
                    // names intact.
                    attPart.Name = System.IO.Path.GetFileName(attachedFile);
                    attPart.NameEncoding = Encoding.UTF8;
                    mail.Attachments.Add(attPart);
                }

                // Requests a DSN on success, on failure and on delay together.
                if (emailToSend.RequestDeliveryNotification)
                    mail.DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnSuccess
                                                       | System.Net.Mail.DeliveryNotificationOptions.OnFailure
                                                       | System.Net.Mail.DeliveryNotificationOptions.Delay;

                // Read receipts are requested by header and always go to the From address, not to
                // ReplyTo.
                if (emailToSend.RequestReadReceipt)
                    mail.Headers.Add("Disposition-Notification-To", mail.From.Address);

                // UTF-8 header encoding keeps non-ASCII subjects and display names intact.
                mail.HeadersEncoding = Encoding.UTF8;

                return mail;
            }
            catch
            {
                mail.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Sends through System.Net.Mail.SmtpClient, either plain or with EnableSsl (STARTTLS).
        /// </summary>
        private static void SmtpSendUsingNonOrExplicitSSL(DotNetMailer.Email emailToSend)
        {
            using (MailMessage mail = BuildMailMessage(emailToSend))
            {
                using SmtpClient sc = new SmtpClient();
                sc.Host = emailToSend.SmtpClient.server;
                sc.Port = emailToSend.SmtpClient.serverPort;
                sc.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                sc.UseDefaultCredentials = emailToSend.SmtpClient.defaultCredentials;
                sc.EnableSsl = emailToSend.SmtpClient.enableSSL;

                // A timeout of 0 or below leaves SmtpClient's own default in place.
                if (emailToSend.SmtpClient.serverTimeout > 0)
                    sc.Timeout = emailToSend.SmtpClient.serverTimeout;

                // Explicit credentials are set only when default credentials are off and a user
                // name is present; an empty user name still passes this check.
                if (sc.UseDefaultCredentials == false && emailToSend.SmtpClient.userName != null)
                    sc.Credentials = new System.Net.NetworkCredential(emailToSend.SmtpClient.userName, emailToSend.SmtpClient.userPassword);

                //podpora pro TLS 1.2
                SecurityProtocolType originalProtocol = ServicePointManager.SecurityProtocol;
                // The process-wide protocol setting is forced to TLS 1.2 only for SSL sends and is
                // restored in finally, so a failed send does not leave it changed.
                try
                {
                    if (sc.EnableSsl)
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }

                    sc.Send(mail);
                }
                finally
                {
                    ServicePointManager.SecurityProtocol = originalProtocol;
                }
            }
        }

        /// <summary>
        /// Hands the built message to SmtpImplicitTlsSender for servers that expect TLS from the
        /// first byte. The defaultCredentials flag is not consulted here; user name and password
        /// are always passed through.
        /// </summary>
        private static void SmtpSendUsingImplicitTls(DotNetMailer.Email emailToSend)
        {
            // The 100,000 ms fallback equals SmtpClient's own default timeout, so both send paths
            // wait equally long when no timeout is given.
            int mailTimeoutMs = (emailToSend.SmtpClient.serverTimeout > 0) ? emailToSend.SmtpClient.serverTimeout : 100000; // defaultni 100sec (100000)

            using (MailMessage mail = BuildMailMessage(emailToSend))
            {
                SmtpImplicitTlsSender.Send(
                   mail,
                   emailToSend.SmtpClient.server,
                   emailToSend.SmtpClient.serverPort,
                   emailToSend.SmtpClient.userName,
                   emailToSend.SmtpClient.userPassword,
                   mailTimeoutMs
               );
            }
        }


        #endregion SEND MAIL


        #region QR CODE GENERATION ****************************************************************************

        /// <summary>
        /// Values are inserted verbatim with no escaping, and empty values still produce their
        /// keys. For example, ACC "X", AM "100.00" and the rest empty give
        /// "SPD*1.0*ACC:X*AM:100.00*CC:*MSG:*XVS:*XSS:*XCS:". The image is written by
        /// GenerateQRCode, which saves JPEG data whatever extension the path has.
        /// </summary>
        public static string GenerateSPDQRCode(string ACC, string AM, string CC, string MSG, string XVS, string XSS, string XCS, int outputPNGFFileSize, string outputPNGFilePath)
        {
            SPD mySPD = new SPD();
            mySPD.ACC = ACC;
            mySPD.AM = AM;
            mySPD.CC = CC;
            mySPD.MSG = MSG;
            mySPD.XVS = XVS;
            mySPD.XSS = XSS;
            mySPD.XCS = XCS;

            string spd = string.Format("SPD*1.0*ACC:{0}*AM:{1}*CC:{2}*MSG:{3}*XVS:{4}*XSS:{5}*XCS:{6}", ACC, AM, CC, MSG, XVS, XSS, XCS);
            return DotNetLibZenbetra.GenerateQRCode(spd, outputPNGFFileSize, outputPNGFilePath);
        }
        /// <summary>
        /// Renders the text as a square QR code, with both width and height set to the size
        /// argument, and saves it as JPEG. Returns "OK" or the text from returnError.
        /// </summary>
        public static string GenerateQRCode(string textToConvert, int outputJPGFFileSize, string outputJPGFilePath)
        {
            try
            {
                ZXing.BarcodeFormat BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
                ImageFormat OutputImageFormat = ImageFormat.Jpeg;
                string OutputFileName = outputJPGFilePath;
                int iWidth = outputJPGFFileSize;
                int iHeight = outputJPGFFileSize;

                var barcodeWriter = new ZXing.BarcodeWriter();
                barcodeWriter.Format = BarcodeFormat;
                barcodeWriter.Options = new ZXing.Common.EncodingOptions { Width = iWidth, Height = iHeight };

                // The bitmap holds GDI+ resources; the using declaration releases them after the
                // save.
                using var bitmap = barcodeWriter.Write(textToConvert);
                bitmap.Save(OutputFileName, OutputImageFormat);
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }

            return "OK";
        }

        #endregion QR CODE


        /// <summary>
        /// Returns "OK", "Email format not valid", or error text. A null input makes Regex.IsMatch
        /// throw, so it returns error text rather than the validation message.
        /// </summary>
        public static string IsValidEmail(string emailIn)
        {
            bool bRet = false;
            try
            {
                bRet = Regex.IsMatch(emailIn, @"^(?("")("".+?""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$");
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }

            if (!bRet)
                return "Email format not valid";

            return "OK";
        }

        #region CONVERT OFFICE (2003+: WORD,EXCEL,POWERPOINT) to PDF ****************************************************************************
        /// <summary>
        /// Starts a new Word instance, opens the file, and exports the whole document to PDF
        /// optimized for print without bookmarks.
        /// </summary>
        public static string ConvertWordToPdf(string inputFile, string outputFileName)
        {
            Microsoft.Office.Interop.Word.Application word = new Microsoft.Office.Interop.Word.ApplicationClass();
            Microsoft.Office.Interop.Word.Document wordDocument = null;
            object file = inputFile;
            object missing = Type.Missing;
            try
            {
                Documents wordDocuments = word.Documents;
                wordDocument = wordDocuments.Open(ref file, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                wordDocument.ExportAsFixedFormat(outputFileName, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent, false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false, ref missing);
            }
            catch (Exception ex)
            {
                // The return inside catch still runs the finally block, so the document is closed
                // and Word quits on failure too.
                return returnError(ex);
            }
            finally
            {
                // Closing without saving, then quitting, keeps the source file untouched and
                // avoids Word prompting for changes.
                if (wordDocument != null)
                    wordDocument.Close(WdSaveOptions.wdDoNotSaveChanges, missing, missing);
                if (word != null)
                {
                    word.Quit(WdSaveOptions.wdDoNotSaveChanges, missing, missing);
                    word = null;
                }

            }

            return "OK";
        }
        /// <summary>
        /// Starts a hidden Excel instance and exports the workbook to PDF at standard quality.
        /// </summary>
        public static string ConvertExcelToPdf(string inputFile, string outputFileName)
        {
            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            excel.Visible = false;

            Microsoft.Office.Interop.Excel.Workbook workbook = null;
            Microsoft.Office.Interop.Excel.Workbooks workbooks = null;

            try
            {
                workbooks = excel.Workbooks;
                workbook = workbooks.Open(inputFile);

                workbook.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF, outputFileName, XlFixedFormatQuality.xlQualityStandard, true, true, Type.Missing, Type.Missing, false);
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }
            finally
            {
                // Releases the workbook, then the Workbooks collection, then the application. Each
                // release drops its runtime callable wrapper so the Excel process is not kept
                // alive by references held here.
                if (workbook != null)
                {
                    workbook.Close(XlSaveAction.xlDoNotSaveChanges);

                    while (System.Runtime.InteropServices.Marshal.FinalReleaseComObject(workbook) != 0);
                    {
                        workbook = null;
                    }
                }
                if (workbooks != null)
                {
                    workbooks.Close();

                    while (System.Runtime.InteropServices.Marshal.FinalReleaseComObject(workbooks) != 0)
                    {
                    }
                    workbooks = null;
                }

                // Quit is called both on the application object and through its Application
                // property before the final release.
                if (excel != null)
                {
                    excel.Quit();
                    excel.Application.Quit();

                    while (System.Runtime.InteropServices.Marshal.FinalReleaseComObject(excel) != 0)
                    {
                    }
                    excel = null;
                }
            }
            return "OK";
        }
        /// <summary>
        /// Opens the presentation without a window and exports all slides to PDF with screen
        /// intent.
        /// </summary>
        public static string ConvertPowerPointToPdf(string inputFile, string outputFileName)
        {
            Microsoft.Office.Interop.PowerPoint.Application powerpoint = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();

            Microsoft.Office.Interop.PowerPoint.Presentation pptPresentation = null;

            try
            {
                pptPresentation = powerpoint.Presentations.Open(inputFile, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                pptPresentation.ExportAsFixedFormat(outputFileName, Microsoft.Office.Interop.PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF, Microsoft.Office.Interop.PowerPoint.PpFixedFormatIntent.ppFixedFormatIntentScreen, Microsoft.Office.Core.MsoTriState.msoFalse, PpPrintHandoutOrder.ppPrintHandoutVerticalFirst, PpPrintOutputType.ppPrintOutputSlides, Microsoft.Office.Core.MsoTriState.msoFalse, null, PpPrintRangeType.ppPrintAll, string.Empty, false, true, true, true, false, Type.Missing);
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }
            finally
            {
                // Closes the presentation before quitting PowerPoint and releases each COM
                // wrapper, so the PowerPoint process is not held open.
                if (pptPresentation != null)
                {
                    pptPresentation.Close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pptPresentation);
                    pptPresentation = null;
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
        #endregion CONVERT OFFICE (2003+: WORD,EXCEL,POWERPOINT) to PDF


        /// <summary>
        /// Forwards every argument unchanged to EET.OdesliTrzbu. There is no try/catch here, so
        /// anything that call throws reaches the caller.
        /// </summary>
        public static string SendPaymentEET2(string eetUrl, string timeout, string saveXMLsTo, string certThumbprint, string overeni, string prvnizaslani, string eic_popl,
                                                string eic_poverujiciho, string povereni_vice_popl, string id_jednotky, string id_pokl, string porad_cis, string dat_trzby,
                                                string celk_trzba, string urceno_cerp_zuct, string cerp_zuct)
        {
            return EET.OdesliTrzbu(eetUrl, timeout, saveXMLsTo, certThumbprint, overeni, prvnizaslani, eic_popl, eic_poverujiciho, povereni_vice_popl, id_jednotky, id_pokl,
                                    porad_cis, dat_trzby, celk_trzba, urceno_cerp_zuct, cerp_zuct);
        }

        /// <summary>
        /// Ignores all of its parameters and always returns a fixed KOD/INFO string with code -2001
        /// that points callers to SendPaymentEET2.
        /// </summary>
        public static string SendPayment(string eetUrl, string timeout, string saveXMLsTo, string certThumbprint, string overeni, string prvnizaslani, string dic_popl, string id_provoz,
                                        string id_pokl, string rezim, string porad_cis, string dat_trzby, string celk_trzba, string zakl_nepodl_dph, string zakl_dan1, string dan1,
                                        string zakl_dan2, string dan2, string zakl_dan3, string dan3, string cest_sluz, string pouzit_zboz1, string pouzit_zboz2, string pouzit_zboz3,
                                        string urceno_cerp_zuct, string cerp_zuct)
        {
            return "KOD=\"-2001\";INFO=EET 1.0 bylo zruseno. Pouzijte funkci SendPaymentEET2 (EET 2.0).";
        }


        /// <summary>
        /// Forwards directly to EET; exceptions are not caught here.
        /// </summary>
        public static string GetUserCertificatesFromPersonalStore()
        {
            return EET.GetListOfCertificatesFromUserPersonalStore();
        }



        #region PRIVATE METHODS ****************************************************************************
        /// <summary>
        /// With an exception, it returns the prefix, two newlines, the timestamp, the message, the
        /// inner exception and the stack trace, joined by dashed separators. Without one, it
        /// returns the prefix alone. The same text is written over LOGPATH; if that write throws,
        /// the exception escapes from the caller's catch block.
        /// </summary>
        private static string returnError(string exStr, Exception ex)
        {
            string str = (ex != null) ? string.Format("{0} {1}{1} {2} -------------- {3} -------------- {4} -------------- {5}", exStr, Environment.NewLine, DateTime.Now, ex.Message, ex.InnerException, ex.StackTrace) : exStr;

            //vytvor log file pokud posleme volani se stringem
            System.IO.File.WriteAllText(LOGPATH, str);

            return str;
        }
        private static string returnError(string exStr)
        {
            return returnError(exStr, null);
        }
        private static string returnError(Exception ex)
        {
            return returnError("", ex);
        }

        private static List<DotNetEmailAddress> getListOfEmails(string emails)
        {
            List<DotNetEmailAddress> dotMails = new List<DotNetEmailAddress>();

            if (!string.IsNullOrEmpty(emails))
            {
                string[] addresses = emails.Split(';');
                foreach (string address in addresses.Where(s => !string.IsNullOrWhiteSpace(s)))
                {
                    dotMails.Add(new DotNetEmailAddress(address.Trim(), ""));
                }
            }
            return dotMails;
        }
        private static string getMailWithName(DotNetEmailAddress mailAddress)
        {
            if (!string.IsNullOrEmpty(mailAddress.name))
                return "\"" + mailAddress.name + "\" <" + mailAddress.email + ">";
            else
                return mailAddress.email;
        }

        //Download obrazku pro IP kameru
        static async Task<string> GetDataFromURLDigest(string imageUrl, string saveToFile, string userName, string userPassword)
        {
            // Downloads the image at the URL and writes it to the target file. Returns "OK", a
            // Czech message if saving reports failure, or error text for any exception.
            try
            {
                byte[] buffer;

                // When a user name is given, the plain client is replaced by one whose handler
                // carries the credentials, with a 2-second timeout. Without one, HttpClient keeps
                // its default timeout.
                var client = new HttpClient();
                if (!string.IsNullOrEmpty(userName))
                {
                    var nwCredential = new NetworkCredential(userName, userPassword);
                    var handler = new HttpClientHandler { Credentials = nwCredential };

                    client.Dispose();
                    client = new HttpClient(handler);
                    client.Timeout = TimeSpan.FromSeconds(2);
                }

                // Disposes whichever client ended up in the variable, along with the response
                // stream.
                using (client)
                using (var imageReader = await client.GetStreamAsync(imageUrl))
                {
                    // The whole response is copied into memory before anything is written, so the
                    // target file is only opened once the download has finished.
                    var memoryStream = new MemoryStream();
                    imageReader.CopyTo(memoryStream);

                    buffer = memoryStream.ToArray();

                    if (buffer != null && !SaveImageSnapshot(buffer, saveToFile))
                        return "Chyba při ukládání snímku";
                }

                return "OK";
            }
            catch (Exception ex)
            {
                return returnError(ex);
            }
        }

        /// <summary>
        /// Creates the target directory if needed; this does nothing when it already exists.
        /// FileMode.Create replaces an existing file. It returns true whenever it completes, and
        /// exceptions propagate to the catch in GetDataFromURLDigest.
        /// </summary>
        static bool SaveImageSnapshot(byte[] jpgDataBuffer, string saveToFile)
        {

            // Assure that the directory exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(saveToFile));

            // Save the file.
            using (var fileToWriteTo = new FileStream(saveToFile, FileMode.Create))
            {
                fileToWriteTo.Write(jpgDataBuffer, 0, jpgDataBuffer.Length);

                fileToWriteTo.Flush();
                fileToWriteTo.Dispose();
            }
            return true;
        }

        #endregion PRIVATE METHODS
    }
}
