using System.Collections.Generic;

namespace DotNetMailer
{
    /// <summary>
    /// Plain data holder for one message. The trailing comments name the setting each property
    /// corresponds to.
    /// </summary>
    class Email
    {
        public DotNetEmailSmtpClient SmtpClient { get; set; }         // DotNetEmailSmtpClient

        public DotNetEmailAddress From { get; set; }                        // From ("email name")
        public DotNetEmailAddress ReplyTo { get; set; }                     // ReplyTo ("email name")


        /// <summary>
        /// The constructor leaves the recipient lists null until they are assigned.
        /// </summary>
        public List<DotNetEmailAddress> To { get; set; }                    // ToEmailsString - Recipients separated by semicolon "email1 name1;email2 name2;..."
        public List<DotNetEmailAddress> ToCC { get; set; }                  // CCEmailsString
        public List<DotNetEmailAddress> ToBCC { get; set; }                 // BCCEmailsString

        public string Subject { get; set; }                           // Subject
        public string Body { get; set; }                              // Body of email

        /// <summary>
        /// Null until assigned, like the recipient lists.
        /// </summary>
        public List<string> AttachedFiles { get; set; }                     // AttachedFilesX = list of "full file path"
        public string AttachedFolderFilesZip { get; set; }           // AttachedFolderFilesZipX
        public string AttachedFolderFilesZipPassword { get; set; }   // AttachedFolderFilesZipPasswordX
        public bool RequestDeliveryNotification { get; set; }         // RequestDeliveryNotification
        public bool RequestReadReceipt { get; set; }                  // RequestReadReceipt

        public Email()
        {
        }
    }

    /// <summary>
    /// SMTP connection settings. Property names are lower case as they stand.
    /// </summary>
    class DotNetEmailSmtpClient
    {
        // Server - SMTP settings
        public string server { get; set; }                // SmtpServerString
        public int serverPort { get; set; }               // SmtpServerPort 
        public bool defaultCredentials { get; set; }      // SmtpDefaultCredentials
        // Enable SSL support - SSL (Secure Sockets Layer)
        public bool enableSSL { get; set; }               // SmtpEnableSSL
        public int sslMode { get; set; }                // SmtpSSLmode
        public string userName { get; set; }              // SmtpUserNameString
        public string userPassword { get; set; }          // SmtpUserPasswordString
        public int serverTimeout { get; set; }            // serverTimeout
    }

    class DotNetEmailAddress
    {
        public string email { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Both values are stored exactly as given, without validation or trimming.
        /// </summary>
        public DotNetEmailAddress(string e, string n)
        {
            this.email = e;
            this.name = n;
        }
    }
}
