using Beltaro.Erp.Equals.Domain.Abstraction.Handler;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Microsoft.Extensions.Configuration;

namespace Beltaro.Erp.Equals.Domain.Service
{
    /// <summary>
    /// Classe de serviço UtilService
    /// </summary>
    public class UtilService : IUtilService
    {

        #region Atributos privados da classe de serviço

        /// <summary>
        /// Atributo privado da interface de identificação do auto mapper automático do IConfiguration
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// Atributo privado da interface de injeção de dependência do FileHandler
        /// </summary>
        private IFileHandler _fileHandler;

        #endregion

        #region Métodos construtores da classe de serviço

        /// <summary>
        /// Método construtor da classe de serviço UtilService
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="fileHandler"></param>
        public UtilService(IConfiguration configuration, IFileHandler fileHandler)
        {
            _configuration = configuration;
            _fileHandler = fileHandler;
        }
        #endregion

        /// <summary>
        /// Creates or removes the lock file that marks an extraction in progress; true starts,
        /// false ends.
        /// </summary>
        public void Semaforo(bool inicio)
        {
            //Verifica se o aplicativo está processando
            var semaforo = _configuration.GetValue<string>("AppSettings:Semaforo") ?? "";

            var pathSemaforo = _configuration.GetValue<string>("AppSettings:PastaSaida") ?? "";

            // The separator is always appended, so with both settings missing the path is just a
            // single backslash; that case is checked next.
            pathSemaforo += "\\" + semaforo;

            // Only the case where both settings are empty is caught; with one of them empty a
            // relative or root-level path is still used.
            if (pathSemaforo == "\\")
            {
                return;
            }

            var existSemaforo = _fileHandler.Exists(pathSemaforo);

            // Starting writes the lock file only when absent, so a second start does not fail but
            // also does not report that another run holds the lock.
            if (inicio)
            {
                if (!existSemaforo)
                {
                    _fileHandler.WriteAllText(pathSemaforo, "Extraindo");
                }
            }
            else
            {
                // Ending deletes the lock file unconditionally, even if this run did not create
                // it.
                _fileHandler.Delete(pathSemaforo);
            }
        }
    }
}
