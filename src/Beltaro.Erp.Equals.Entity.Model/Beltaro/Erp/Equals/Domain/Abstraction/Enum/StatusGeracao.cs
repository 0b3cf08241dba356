namespace Beltaro.Erp.Equals.Domain.Abstraction.Enum;

/// <summary>
/// Status geração extrator
/// </summary>
public enum StatusGeracao
{
    /// <summary> 
    /// - Aguadando processamento.<br/>
    /// Quando ainda não iniciado.
    /// </summary>
    AGUARDANDO_PROCESSAMENTO = 1,

    /// <summary> 
    /// - Em processamento.<br/>
    /// Quando ainda está em processamento.
    /// </summary>
    EM_PROCESSAMENTO = 2,

    /// <summary> 
    /// - Concluido.<br/>
    /// Quando concluído com sucesso.
    /// </summary>
    CONCLUIDO = 3,

    /// <summary> 
    /// - Erro.<br/>
    /// Quando processamento com algum erro.
    /// </summary>
    ERRO = 4,
    
    /// <summary> 
    /// - Relatório excluido.<br/>
    /// Quando o relatório foi excluido no "Bússula API".
    /// </summary>
    RELATORIO_EXCLUIDO = 5,
    
    /// <summary> 
    /// - Download em andamento.<br/>
    /// Quando o relatório está em progresso de download dos arquivos.
    /// </summary>
    DOWNLOAD_EM_ANDAMENTO = 6,
    
    /// <summary> 
    /// - Download concluído.<br/>
    /// Quando o relatório terminou o processo de download dos arquivos.
    /// </summary>
    DOWNLOAD_CONCLUIDO = 7
}
