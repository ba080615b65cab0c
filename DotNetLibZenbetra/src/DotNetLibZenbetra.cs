/*
 * Exposes static entry points that send SMTP mail, write QR code images, check an email address
 * against a regular expression and convert Office files to PDF through COM automation. Each public
 * method returns the string "OK" on success, or otherwise the text built by returnError, which
 * also writes that text to a log file. SendMail turns its flat string arguments into an Email
 * object, optionally zips a folder into a temporary attachment, and hands the message to one of
 * two private senders chosen by port and SSL flag. The Office converters start an application
 * instance per call and close and quit it in a finally block, whether or not the export succeeded.
 */
using System;
using System.IO;
using Ionic.Zip;
using System.Net;
using System.Net.Mail;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZXing;
using System.Text;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;
using DotNetMailer;

public class DotNetLibZenbetra
{
    /// <summary>
    /// Relative file name, so the log lands in the process's current working directory; returnError
    /// overwrites it on every call.
    /// </summary>
    private const string LOGPATH = "_err_dotnetlib.log";

    /// <summary>
    /// Private, so outside code cannot create instances and reaches the class only through its
    /// static members.
    /// </summary>
    private DotNetLibZenbetra()
    {
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
    }

    /// <summary>
    /// Always returns 1 and touches no state, so a caller can use it to see that the library loads
    /// and a static call succeeds.
    /// </summary>
    public static int TestDll()
    {
        return 1;
    }

    /// <summary>
    /// Returns "OK" after a send, or the error text from returnError; the temporary zip, if one was
    /// made, is deleted in finally on both paths.
    /// </summary>
    public static String SendMail(
        Boolean testLog,
        String server,
        Int32 serverPort,
        Boolean defaultCredentials,
        Int32 enableSSL,
        String userName,
        String userPassword,
        String fromEmail,
        String fromName,
        String replyToEmail,
        String toList,
        String toCCList,
        String toBCCList,
        String subject,
        String body,
        String attachedFiles,
        String attachedFolderFilesZip,
        String attachedFolderFilesZipPassword,
        Boolean requestDeliveryNotification,
        Boolean requestReadReceipt)
    {
        #region TestLog
        // Built before any parsing so the catch block can still log the call's arguments if
        // building the message throws; both passwords are replaced with asterisks, and the string
        // stays empty when testLog is false. Example: testLog true, server "smtp", port 25 gives a
        // string starting ["True", "smtp", "25", ...].
        String testLogCommand = (testLog == true) ? "[\"" + String.Join("\", \"",
                                                                        testLog.ToString(),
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
                                                                        requestReadReceipt.ToString()) + "\"]" : "";
        #endregion

        // Declared outside the try so the finally block can see and delete the zip.
        String tempFilePath = null;
        try
        {
            #region ProcessEmail
            DotNetEmailAddress fromAddress = new DotNetEmailAddress(fromEmail, fromName);
            // The reply address always has an empty name; an empty replyToEmail is kept here, and
            // both senders skip Reply-To when the email is empty.
            DotNetEmailAddress replyAddress = new DotNetEmailAddress(replyToEmail, String.Empty);
            // Each list becomes a non-null, possibly empty list, so the senders can iterate To, CC
            // and BCC without further checks.
            List<DotNetEmailAddress> toListMails = getListOfEmails(toList);
            List<DotNetEmailAddress> toCCListMails = getListOfEmails(toCCList);
            List<DotNetEmailAddress> toBCCListMails = getListOfEmails(toBCCList);

            DotNetEmailSmtpClient smtpClient = new DotNetEmailSmtpClient();
            smtpClient.defaultCredentials = defaultCredentials;
            // Any positive value turns SSL on; zero or a negative value turns it off.
            smtpClient.enableSSL = (enableSSL > 0 ? true : false);
            smtpClient.server = server;
            smtpClient.serverPort = serverPort;
            smtpClient.userName = userName;
            smtpClient.userPassword = userPassword;

            Email emailToSend = new Email();
            emailToSend.AttachedFiles = new List<String>();
            if (!String.IsNullOrEmpty(attachedFiles))
            {
                // Entries are trimmed and blank ones, such as one after a trailing ';', are skipped.
                foreach (String file in attachedFiles.Split(new Char[] { ';' }))
                    if (!String.IsNullOrWhiteSpace(file)) emailToSend.AttachedFiles.Add(file.Trim());
            }
            emailToSend.AttachedFolderFilesZip = attachedFolderFilesZip;
            emailToSend.AttachedFolderFilesZipPassword = attachedFolderFilesZipPassword;
            emailToSend.Body = body;
            emailToSend.From = fromAddress;
            emailToSend.ReplyTo = replyAddress;
            emailToSend.SmtpClient = smtpClient;
            emailToSend.Subject = subject;
            emailToSend.To = toListMails;
            emailToSend.ToBCC = toBCCListMails;
            emailToSend.ToCC = toCCListMails;
            emailToSend.RequestDeliveryNotification = requestDeliveryNotification;
            emailToSend.RequestReadReceipt = requestReadReceipt;

            // Rebuilt from the populated objects, so a logged success or later failure shows the
            // values as they were stored on the Email.
            testLogCommand = (testLog == true) ? "[\"" + String.Join("\", \"",
                                                                testLog.ToString(),
                                                                smtpClient.server,
                                                                smtpClient.serverPort.ToString(),
                                                                smtpClient.defaultCredentials.ToString(),
                                                                smtpClient.enableSSL.ToString(),
                                                                smtpClient.userName,
                                                                "*********",
                                                                emailToSend.From.email,
                                                                emailToSend.From.name,
                                                                emailToSend.ReplyTo.email,
                                                                toList,
                                                                toCCList,
                                                                toBCCList,
                                                                emailToSend.Subject,
                                                                emailToSend.Body,
                                                                attachedFiles,
                                                                attachedFolderFilesZip,
                                                                "*********",
                                                                requestDeliveryNotification.ToString(),
                                                                requestReadReceipt.ToString()) + "\"]" : "";
            #endregion

            #region Compress Folder
            if (!String.IsNullOrEmpty(emailToSend.AttachedFolderFilesZip))
            {
                // Drops one trailing backslash so the LastIndexOf below yields the folder's own
                // name. Example: "C:\data\docs\" becomes "C:\data\docs", and the zip name starts
                // with "docs".
                if (emailToSend.AttachedFolderFilesZip.LastIndexOf("\\") == emailToSend.AttachedFolderFilesZip.Length - 1)
                    emailToSend.AttachedFolderFilesZip = emailToSend.AttachedFolderFilesZip.Substring(0, emailToSend.AttachedFolderFilesZip.Length - 1);

                using (ZipFile zip = new ZipFile())
                {
                    // Set before AddDirectory so the entries added next are protected; an empty or
                    // null password leaves the archive unencrypted.
                    if (!String.IsNullOrEmpty(emailToSend.AttachedFolderFilesZipPassword)) zip.Password = emailToSend.AttachedFolderFilesZipPassword;

                    // The zip goes into the user's temp directory, named after the folder plus a
                    // timestamp taken from DateTime.Now.
                    tempFilePath = String.Format("{0}\\{1}_{2}.zip", Path.GetTempPath(), emailToSend.AttachedFolderFilesZip.Substring(emailToSend.AttachedFolderFilesZip.LastIndexOf("\\") + 1), DateTime.Now.ToString("yyMMhhmmssff"));
                    zip.AddDirectory(emailToSend.AttachedFolderFilesZip);
                    zip.Save(tempFilePath);
                    // The zip is appended after any files listed in attachedFiles and is then sent
                    // like any other attachment.
                    emailToSend.AttachedFiles.Add(tempFilePath);
                }
            }
            #endregion

            // System.Net.Mail's SmtpClient supports only explicit TLS (STARTTLS), so port 465 with
            // SSL goes through the older System.Web.Mail path; every other combination, including
            // 465 without SSL, uses SmtpClient.
            if (emailToSend.SmtpClient.serverPort == 465 && emailToSend.SmtpClient.enableSSL)//Implicit SSL
            {
                SmtpSendUsingImplicitSSL(emailToSend);
            }
            else//NonOrExplicitSSL
            {
                SmtpSendUsingNonOrExplicitSSL(emailToSend);
            }

            // With test logging on, a successful send still writes the masked command to the log,
            // but the method returns "OK" rather than that text.
            if (testLog == true) returnError(testLogCommand);
        }
        catch (Exception ex)
        {
            // Callers must compare the result with "OK"; on failure they get the logged text,
            // starting with the masked command when testLog was set.
            return returnError(testLogCommand, ex);
        }
        finally
        {
            // Runs on success and on failure, so the zip never outlives the call when deletion
            // succeeds.
            if (!String.IsNullOrEmpty(tempFilePath) && File.Exists(tempFilePath)) File.Delete(tempFilePath);
        }
        return "OK";
    }

    /// <summary>
    /// Sends through System.Net.Mail, where EnableSsl means STARTTLS on a plain connection.
    /// </summary>
    private static void SmtpSendUsingNonOrExplicitSSL(Email emailToSend)
    {
        using (MailMessage mail = new MailMessage())
        {
            mail.From = new MailAddress(emailToSend.From.email, emailToSend.From.name);
            // Reply-To is set only when an address was given.
            if (emailToSend.ReplyTo != null && !String.IsNullOrEmpty(emailToSend.ReplyTo.email)) mail.ReplyTo = new MailAddress(emailToSend.ReplyTo.email);

            // To is not null-checked here; SendMail always supplies a list, possibly empty.
            foreach (DotNetEmailAddress to in emailToSend.To)
                mail.To.Add(new MailAddress(to.email, to.name));

            if (emailToSend.ToCC != null)
            {
                foreach (DotNetEmailAddress to in emailToSend.ToCC)
                    mail.CC.Add(new MailAddress(to.email, to.name));
            }

            if (emailToSend.ToBCC != null)
            {
                foreach (DotNetEmailAddress to in emailToSend.ToBCC)
                    mail.Bcc.Add(new MailAddress(to.email, to.name));
            }

            mail.Subject = emailToSend.Subject;
            mail.Body = emailToSend.Body;

            using SmtpClient smtpClient = new SmtpClient();
            smtpClient.Host = emailToSend.SmtpClient.server;
            smtpClient.Port = emailToSend.SmtpClient.serverPort;
            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtpClient.UseDefaultCredentials = emailToSend.SmtpClient.defaultCredentials;
            smtpClient.EnableSsl = emailToSend.SmtpClient.enableSSL;
            // Credentials are attached only when default credentials are off and a user name
            // exists; the password may be null.
            if (!smtpClient.UseDefaultCredentials && emailToSend.SmtpClient.userName != null) smtpClient.Credentials = new NetworkCredential(emailToSend.SmtpClient.userName, emailToSend.SmtpClient.userPassword);

            foreach (String file in emailToSend.AttachedFiles)
            {
                // Every file is sent as a generic binary type, and Name is cut to the bare file
                // name so recipients do not see the local path; UTF-8 keeps non-ASCII names
                // intact.
                Attachment attachment = new Attachment(file, "application/octet-stream");
                attachment.Name = Path.GetFileName(file);
                attachment.NameEncoding = Encoding.UTF8;
                mail.Attachments.Add(attachment);
            }

            //Bounce Email :Delivery Notification Options: When you use DeliveryNotificationOptions.Never (which is the default), then NO delivery notification e-mails will be sent.
            if (emailToSend.RequestDeliveryNotification)
                mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess | DeliveryNotificationOptions.OnFailure | DeliveryNotificationOptions.Delay;
            // The read receipt is requested back to the sender's own address.
            if (emailToSend.RequestReadReceipt)
                mail.Headers.Add("Disposition-Notification-To", mail.From.Address);

            mail.HeadersEncoding = Encoding.UTF8;

            // At the end of the using blocks, disposing the message also disposes its attachments,
            // which frees the file handles before SendMail's finally tries to delete the temporary
            // zip.
            smtpClient.Send(mail);
        }
    }

    /// <summary>
    /// Implicit-SSL sender built on System.Web.Mail, which is configured through CDO field names;
    /// it honours the read-receipt flag but not the delivery-notification flag.
    /// </summary>
    private static void SmtpSendUsingImplicitSSL(Email emailToSend)
    {
        System.Web.Mail.MailMessage message = new System.Web.Mail.MailMessage();
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", emailToSend.SmtpClient.server);
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", emailToSend.SmtpClient.serverPort);
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", "2");//send using port
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");//basic authentication not anonymous
        // User name and password are always sent here, whatever defaultCredentials says.
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", emailToSend.SmtpClient.userName);
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", emailToSend.SmtpClient.userPassword);
        message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "true");

        message.From = getMailWithName(emailToSend.From);

        // Recipients are joined with ';' and their display names are dropped; To, ToCC and ToBCC
        // must be non-null, which SendMail guarantees.
        List<String> toS = new List<String>();
        foreach (DotNetEmailAddress to in emailToSend.To)
            toS.Add(to.email);
        message.To = String.Join(";", toS);

        List<String> toCCS = new List<String>();
        foreach (DotNetEmailAddress to in emailToSend.ToCC)
            toCCS.Add(to.email);
        message.Cc = String.Join(";", toCCS);

        List<String> toBCCS = new List<String>();
        foreach (DotNetEmailAddress to in emailToSend.ToBCC)
            toBCCS.Add(to.email);
        message.Bcc = String.Join(";", toBCCS);

        message.Subject = emailToSend.Subject;
        message.BodyFormat = System.Web.Mail.MailFormat.Text;
        message.Body = emailToSend.Body;
        message.BodyEncoding = Encoding.UTF8;
        // Reply-To is written as a raw header, with the display name in quotes when one is set;
        // ReplyTo itself must not be null.
        if (!String.IsNullOrEmpty(emailToSend.ReplyTo.email)) message.Headers.Add("Reply-To", getMailWithName(emailToSend.ReplyTo));

        if (emailToSend.AttachedFiles.Count > 0)
        {
            foreach (String file in emailToSend.AttachedFiles)
            {
                System.Web.Mail.MailAttachment attach = new System.Web.Mail.MailAttachment(file);
                message.Attachments.Add(attach);
            }
        }
        // Uses the From string, which may include the quoted display name.
        if (emailToSend.RequestReadReceipt)
            message.Headers.Add("Disposition-Notification-To", message.From);
        // SmtpServer is a static property, so its value is shared by every System.Web.Mail send in
        // the process.
        System.Web.Mail.SmtpMail.SmtpServer = String.Format("{0}:{1}", emailToSend.SmtpClient.server, emailToSend.SmtpClient.serverPort);
        System.Web.Mail.SmtpMail.Send(message);
    }

    #region QRCode
    //https://github.com/zxing/zxing/wiki/Creating-a-generic-barcode-generator-using-ZXing
    public static String GenerateSPDQRCode(String aCC, String aM, String cC, String mSG, String xVS, String xSS, String xCS
                                       , Int32 outputPNGFFileSize, String outputPNGFilePath)
    {
        SPD spd = new SPD();
        spd.ACC = aCC;
        spd.AM = aM;
        spd.CC = cC;
        spd.MSG = mSG;
        spd.XVS = xVS;
        spd.XSS = xSS;
        spd.XCS = xCS;

        // Fields are joined with '*' after a fixed header, each behind its label, and inserted as
        // given with no escaping; null arguments become empty text. Example: aCC "X", aM "100.00"
        // gives "SPD*1.0*ACC:X*AM:100.00*CC:..." with the remaining fields after.
        String formatedString = String.Format("SPD*1.0*ACC:{0}*AM:{1}*CC:{2}*MSG:{3}*XVS:{4}*XSS:{5}*XCS:{6}"
                                            , aCC, aM, cC, mSG
                                            , xVS, xSS, xCS);
        // The size becomes the side of a square image, and GenerateQRCode saves it as JPEG
        // whatever extension the path has.
        return GenerateQRCode(formatedString, outputPNGFFileSize, outputPNGFilePath);
    }

    /// <summary>
    /// Writes a square QR image of the given pixel size to the path and returns "OK", or the logged
    /// error text if encoding or saving throws.
    /// </summary>
    public static String GenerateQRCode(String textToConvert, Int32 outputJPGFFileSize, String outputJPGFilePath)
    {
        try
        {
            BarcodeFormat QR_CODE = BarcodeFormat.QR_CODE;
            System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg;
            String outputJPEGFilePath = outputJPGFilePath;
            Int32 width = outputJPGFFileSize;
            Int32 height = outputJPGFFileSize;


            var barcodeWriter = new BarcodeWriter();
            barcodeWriter.Format = QR_CODE;
            barcodeWriter.Options = new ZXing.Common.EncodingOptions
            {
                Height = height,
                Width = width
            };
            // The writer renders to a System.Drawing bitmap, which the using declaration disposes
            // after Save.
            using var result = barcodeWriter.Write(textToConvert);

            result.Save(outputJPEGFilePath, format);
        }
        catch (Exception ex)
        {
            return returnError(ex);
        }
        return "OK";
    }
    #endregion

    public static String IsValidEmail(String emailIn)
    {
        Boolean isEmailValid = false;
        try
        {
            Regex regex = new Regex(@"^(?(\"")(\"".+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$");
            // A null input throws ArgumentNullException, which is caught and returned as logged
            // error text, not as "Email format not valid".
            isEmailValid = regex.IsMatch(emailIn);
        }
        catch (Exception ex)
        {
            return returnError(ex);
        }
        if (!isEmailValid) return "Email format not valid";
        return "OK";
    }

    #region Documents
    /// <summary>
    /// Starts a Word instance, opens the file, exports it as PDF, then closes the document without
    /// saving and quits Word in finally, even when opening or export fails.
    /// </summary>
    public static String ConvertWordToPdf(String inputFile, String outputFileName)
    {
        Microsoft.Office.Interop.Word.ApplicationClass application = new Microsoft.Office.Interop.Word.ApplicationClass();
        Microsoft.Office.Interop.Word.Document document = null;
        try
        {
            // Documents.Open takes its arguments by reference as objects, so the path is boxed
            // first.
            object fileName = inputFile;
            document = application.Documents.Open(ref fileName);
            // Exports the whole document as a print-optimized PDF of the content only, without
            // bookmarks, and without opening the result afterwards.
            document.ExportAsFixedFormat(outputFileName, WdExportFormat.wdExportFormatPDF,
                false,
                WdExportOptimizeFor.wdExportOptimizeForPrint,
                WdExportRange.wdExportAllDocument,
                1,
                1,
                WdExportItem.wdExportDocumentContent,
                false,
                false,
                WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                false,
                false,
                false);
        }
        catch (Exception ex)
        {
            return returnError(ex);
        }
        finally
        {
            // The document is closed before Word quits; it stays null if Open threw, so only the
            // application is shut down then.
            if (document != null)
                document.Close(WdSaveOptions.wdDoNotSaveChanges);
            if (application != null)
            {
                application.Quit(WdSaveOptions.wdDoNotSaveChanges);
                application = null;
            }
        }
        return "OK";
    }

    public static String ConvertExcelToPdf(String inputFile, String outputFileName)
    {
        // A hidden Excel instance; each COM object taken from it is kept in a variable so it can
        // be released on its own.
        Microsoft.Office.Interop.Excel.Application application = new Microsoft.Office.Interop.Excel.ApplicationClass();
        application.Visible = false;
        Microsoft.Office.Interop.Excel.Workbook workbook = null;
        Microsoft.Office.Interop.Excel.Workbooks workbooks = null;
        try
        {
            // Workbooks is held separately because it is a COM object of its own that must be
            // released, not just a step on the way to Open.
            workbooks = application.Workbooks;
            workbook = workbooks.Open(inputFile);
            // Standard-quality PDF including document properties and ignoring print areas; the
            // missing From/To values leave the page range open, and the file is not opened
            // afterwards.
            workbook.ExportAsFixedFormat(Microsoft.Office.Interop.Excel.XlFixedFormatType.xlTypePDF, outputFileName, Microsoft.Office.Interop.Excel.XlFixedFormatQuality.xlQualityStandard
                                        , true
                                        , true
                                        , Type.Missing
                                        , Type.Missing
                                        , false);
        }
        catch (Exception ex)
        {
            return returnError(ex);
        }
        finally
        {
            // Release runs child objects before the parent: workbook, then the workbooks
            // collection, then the application, so no reference is left holding the Excel process
            // open.
            if (workbook != null)
            {
                workbook.Close(Microsoft.Office.Interop.Excel.XlSaveAction.xlDoNotSaveChanges);
                // FinalReleaseComObject drops the runtime wrapper's whole reference count at once,
                // and the loop stops when it reports zero.
                do
                {
                } while (Marshal.FinalReleaseComObject(workbook) != 0);
                workbook = null;
            }
            if (workbooks != null)
            {
                workbooks.Close();
                do
                {
                } while (Marshal.FinalReleaseComObject(workbooks) != 0);
                workbooks = null;
            }
            if (application != null)
            {
                application.Quit();
                application.Application.Quit();
                do
                {
                } while (Marshal.FinalReleaseComObject(application) != 0);
                application = null;
            }
        }
        return "OK";
    }

    public static String ConvertPowerPointToPdf(String inputFile, String outputFileName)
    {
        Microsoft.Office.Interop.PowerPoint.ApplicationClass application = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
        Microsoft.Office.Interop.PowerPoint.Presentation presentation = null;
        try
        {
            // Opened neither read-only nor untitled, and with no window.
            presentation = application.Presentations.Open(inputFile,
                Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Core.MsoTriState.msoFalse);
            // Screen-intent PDF of all slides without frames or hidden slides; document properties
            // are left out, while IRM settings, structure tags and bitmaps for missing fonts are
            // kept, and PDF/A is not requested.
            presentation.ExportAsFixedFormat(outputFileName,
                Microsoft.Office.Interop.PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF,
                Microsoft.Office.Interop.PowerPoint.PpFixedFormatIntent.ppFixedFormatIntentScreen,
                Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Interop.PowerPoint.PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
                Microsoft.Office.Interop.PowerPoint.PpPrintOutputType.ppPrintOutputSlides,
                Microsoft.Office.Core.MsoTriState.msoFalse, null,
                Microsoft.Office.Interop.PowerPoint.PpPrintRangeType.ppPrintAll,
                string.Empty,
                false,
                true,
                true,
                true,
                false,
                Type.Missing);
        }
        catch (Exception ex)
        {
            return returnError(ex);
        }
        finally
        {
            // Each object is closed or quit first, then its COM wrapper is released once,
            // presentation before application.
            if (presentation != null)
            {
                presentation.Close();
                Marshal.ReleaseComObject(presentation);
                presentation = null;
            }
            if (application != null)
            {
                application.Quit();
                Marshal.ReleaseComObject(application);
                application = null;
            }
        }
        return "OK";
    }
    #endregion

    /// <summary>
    /// With an exception, the text is the prefix, two line breaks, the current time, then message,
    /// inner exception and stack trace split by dashes; without one, it is just the prefix.
    /// WriteAllText replaces the log each time, so it holds only the latest entry, and a failed
    /// write throws out of the caller's catch block.
    /// </summary>
    private static String returnError(String exStr, Exception ex)
    {
        String logStr = ex != null ? String.Format("{0} {1}{1} {2} -------------- {3} -------------- {4} -------------- {5}", exStr, Environment.NewLine, DateTime.Now, ex.Message, ex.InnerException, ex.StackTrace) : exStr;
        File.WriteAllText(LOGPATH, logStr);
        return logStr;
    }

    /// <summary>
    /// Logs and returns the given text unchanged.
    /// </summary>
    private static String returnError(String exStr)
    {
        return returnError(exStr, null);
    }

    /// <summary>
    /// Logs an exception with an empty prefix.
    /// </summary>
    private static String returnError(Exception ex)
    {
        return returnError("", ex);
    }

    #region Email functions
    private static List<DotNetEmailAddress> getListOfEmails(String emails)
    {
        List<DotNetEmailAddress> retVal = new List<DotNetEmailAddress>();
        if (!String.IsNullOrEmpty(emails))
        {
            foreach (String mail in emails.Split(new Char[] { ';' }))
                if (!String.IsNullOrWhiteSpace(mail)) retVal.Add(new DotNetEmailAddress(mail.Trim(), String.Empty));
        }
        return retVal;
    }

    private static String getMailWithName(DotNetEmailAddress mailAddress)
    {
        if (!String.IsNullOrEmpty(mailAddress.name)) return String.Format("\"{0}\" <{1}>", mailAddress.name, mailAddress.email);
        return mailAddress.email;
    }
    #endregion
}
