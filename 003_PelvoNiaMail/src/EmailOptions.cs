namespace PelvoNia.Mail
{
    /// <summary>
    /// SMTP settings, read from the appsettings section EmailOption; UserName is also the sender address.
    /// </summary>
    public class EmailOptions
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool EnableSSL { get; set; }
        public bool UseDefaultCredentials { get; set; }
    }
}
