/*
 * Plain data classes that Newtonsoft.Json fills from the settings file and writes back to it.
 * There is one class per nested JSON object, and the property names serve as the JSON keys.
 */
namespace CustomFormInstaller.Model
{
    public class AppConfigurations
    {
        /// <summary>
        /// Any of these sections is null after deserialization if the JSON lacks it, and
        /// SaveAppConfigurations needs ConnectionStrings to be set.
        /// </summary>
        public Logging Logging { get; set; }
        public AppSettings AppSettings { get; set; }
        public ConnectionStrings ConnectionStrings { get; set; }
    }

    public class Logging
    {
        public LogLevel LogLevel { get; set; }
    }

    public class LogLevel
    {
        public string Default { get; set; }
        public string MicrosoftHostingLifetime { get; set; }
    }

    public class AppSettings
    {
        /// <summary>
        /// Integer and boolean settings stay 0 and false when their key is absent from the JSON,
        /// because no other defaults are set here.
        /// </summary>
        public int DiasMaximosIntegracao { get; set; }
        public int DiaMovimentoFilial { get; set; }
        public int SegundosIntervalo { get; set; }
        public int RegistroPagina { get; set; }
        public string PastaSaida { get; set; }
        public string PastaExpurgo { get; set; }
        public string Semaforo { get; set; }
        public string EndPointSolicitarRelatorio { get; set; }
        public string EndPointVendas { get; set; }
        public string EndPointDownloadRelatorio { get; set; }
        public string EndPointStatusRelatorio { get; set; }
        public string EndPointPagarme { get; set; }
        public string Token { get; set; }
        public string TokenPagarme { get; set; }
        public int TransacoesRequestEquals { get; set; }
        public int TentativasEnvioRelatorio { get; set; }
        public int MilisengundosEspera { get; set; }
        public int DiasExpurgoCabecalho { get; set; }
        public int DiasExpurgoLog { get; set; }
        public int DiasGeracaoCabecalho { get; set; }
        public int HoraGeracaoCabecalho { get; set; }
        public bool ExecutaExtracaoEquals { get; set; }
        public bool ExecutaPixPagarme { get; set; }
    }

    public class ConnectionStrings
    {
        /// <summary>
        /// Kept encrypted; AppSetting decrypts it before testing the connection.
        /// </summary>
        public string MSSQLConnection { get; set; }
    }
}
