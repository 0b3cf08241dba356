/*
 * Plain settings classes with only auto-properties and no logic. AppConfigurations is the root,
 * and each nested class groups one section, so a value is reached by walking its property path, as
 * in Authentication.FixedProvider.Token. Every reference-typed property starts out null until
 * something sets it, so callers must check each level before going deeper.
 */
using Microsoft.Win32;

namespace CustomInstallWizard.Model
{
    /// <summary>
    /// Root object: each property holds one section, and nothing here fills any of them in.
    /// </summary>
    public class AppConfigurations
    {
        public string Urls { get; set; }
        public Logging Logging { get; set; }
        public string AllowedHosts { get; set; }
        public DatabaseConfig Database { get; set; }
        public AuthenticationConfig Authentication { get; set; }
        public ApplicationInsightsConfig ApplicationInsights { get; set; }
        public AppSettingsConfig AppSettings { get; set; }
        public ConectionStrings ConectionStrings { get; set; }
    }

    public class Logging
    {
        public LogLevel LogLevel { get; set; }
    }

    public class DatabaseConfig
    {
        public string Provider { get; set; }
        public string ConnectionString { get; set; }
    }

    public class AuthenticationConfig
    {
        public FixedProviderConfig FixedProvider { get; set; }
    }

    public class FixedProviderConfig
    {
        public string Token { get; set; }
    }

    public class ApplicationInsightsConfig
    {
        public string InstrumentationKey { get; set; }
        /// <summary>
        /// EnableHeartbeat is false when never set, while the string properties stay null.
        /// </summary>
        public bool EnableHeartbeat { get; set; }
    }

    /// <summary>
    /// Each EndPoint property has a Token property with the same suffix, except
    /// GetEstabelecimentos, and TokenSolicitarRelatorioNovo has no EndPoint counterpart.
    /// </summary>
    public class AppSettingsConfig
    {
        public string CURRENT_PROVIDER { get; set; }
        public string EndPointSolicitarRelatorio { get; set; }
        public string EndPointStatusRelatorio { get; set; }
        public string EndPointDownloadRelatorio { get; set; }
        public string EndPointExcluirRelatorio { get; set; }
        public string EndPointGetEstabelecimentos { get; set; }
        public string TokenSolicitarRelatorio { get; set; }
        public string TokenStatusRelatorio { get; set; }
        public string TokenDownloadRelatorio { get; set; }
        public string TokenExcluirRelatorio { get; set; }
        public string TokenSolicitarRelatorioNovo { get; set; }
    }

    /// <summary>
    /// Two named connection strings, separate from DatabaseConfig.ConnectionString; nothing here
    /// keeps them in step.
    /// </summary>
    public class ConectionStrings
    {
        public string DEV_DATABASE { get; set; }
        public string PRD_DATABASE { get; set; }
    }
}
