namespace CustomInstallWizard.Model
{
    /// <summary>
    /// The Logging:LogLevel section of the API's settings.
    /// </summary>
    public class LogLevel
    {
        public string Default { get; set; }
        public string Microsoft { get; set; }
        public string MicrosoftHostingLifetime { get; set; }
    }
}
