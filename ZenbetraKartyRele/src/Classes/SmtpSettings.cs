/*
 * Holds the sender, server, login and delivery options for outgoing e-mail.
 */
namespace Zenbetra.KartyRele.Classes
{
    /// <summary>
    /// The e-mail settings of PARAMETRY, as GetSmtpSettings reads them.
    /// </summary>
    public class SmtpSettings
    {
        public string SenderName { get; set; }
        public string Sender { get; set; }
        public string SmtpServer { get; set; }
        /// <summary>
        /// Port 25, the standard SMTP port, is kept whenever no other port is set.
        /// </summary>
        public int SmtpPort { get; set; } = 25;
        public string User { get; set; }
        public string UserPassword { get; set; }
        public bool EnableSSL { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public bool RequestReadReceipt { get; set; }
        public bool RequestDelivery { get; set; }
    }
}
