using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Mail;

namespace DotNetMailer
{
    /// <summary>
    /// Plain settings holder with no constructor, so every list and string stays null until the
    /// caller assigns it.
    /// </summary>
    class Email
    {
        /// <summary>
        /// object containing SMTP client settings
        /// </summary>
        public DotNetEmailSmtpClient SmtpClient { get; set; }


        /// <summary>
        /// email odesilatele, je povinny jenom pokud je ReplyTo = null
        /// </summary>
        public DotNetEmailAddress From { get; set; }

        /// <summary>
        /// Reply to
        /// </summary>
        public DotNetEmailAddress ReplyTo { get; set; }

        /// <summary>
        /// List of Comma separated recepients in To, CC and BCC fields of the email.
        /// </summary>
        public List<DotNetEmailAddress> To { get; set; }
        /// <summary>
        /// Both CC and BCC lists start null, not empty; code reading them has to allow for null.
        /// </summary>
        public List<DotNetEmailAddress> ToCC { get; set; }
        public List<DotNetEmailAddress> ToBCC { get; set; }

        /// <summary>
        /// Subject of the email message.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// text zpravy
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// List of files to attach to the email.
        /// </summary>
        public List<string> AttachedFiles { get; set; }

        /// <summary>
        /// z tohot adresare a podadresaru se vsechny soubory Zipnou a ulozi jako Velky.zip. Zip paterne mohou prepsat hodnotu tohoto parametru pokud jsou pouzity v situacich kdy jsou zadany AttachedFiles.
        /// </summary>
        public string AttachedFolderFilesZip { get; set; }

        /// <summary>
        /// Heslo pro Zip archiv
        /// </summary>
        public string AttachedFolderFilesZipPassword { get; set; }

        /// <summary>
        /// if send notification of delivery be requested, default false
        /// </summary>
        public bool RequestDeliveryNotification { get; set; }

        /// <summary>
        /// if send notification of read receipt be requested, default false
        /// </summary>
        public bool RequestReadReceipt { get; set; }

    }

    /// <summary>
    /// Only holds values; nothing here checks that serverPort matches enableSSL, and an unset port
    /// stays 0.
    /// </summary>
    class DotNetEmailSmtpClient
    {
        /// <summary>
        /// SMTP server name
        /// </summary>
        public string server { get; set; }

        /// <summary>
        /// SMTP Port number 
        ///  25 - not secure
        ///  587 - TLS - secure
        ///  465 - SSL - secure
        /// </summary>
        public int serverPort { get; set; }

        /// <summary>
        /// if to use defaultCredentials for SMTP connection.
        /// </summary>
        public bool defaultCredentials { get; set; }

        /// <summary>
        /// It's strongly recommended to use it. 
        /// </summary>
        public bool enableSSL { get; set; }

        /// <summary>
        /// SMTP user defined in Settings.UserName
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// SMTP password defined in Settings.Password
        /// </summary>
        public string userPassword { get; set; }


        /// <summary>
        /// maximalni presahnuti daneho casoveho intervalu, po kterem se synchro tohoto baliku povazuje za failed
        /// </summary>
        public int serverTimeout { get; set; }
    }
    /// <summary>
    /// Address and display name are stored exactly as passed, without trimming, format check or
    /// null check.
    /// </summary>
    class DotNetEmailAddress
    {
        public string email { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Argument order is address first, then display name; both are strings, so swapping them
        /// still compiles.
        /// </summary>
        public DotNetEmailAddress(string e, string n)
        {
            email = e;
            name = n;
        }
    }

}
