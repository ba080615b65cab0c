namespace Zenbetra.KartyRele.Classes
{
    /// <summary>
    /// What the program reads at its start: the database connection and the e-mail settings.
    /// </summary>
    public class Settings
    {
        public string DBConnectionString { get; set; }
        public SmtpSettings SmtpSettings { get; set; }
    }
}
