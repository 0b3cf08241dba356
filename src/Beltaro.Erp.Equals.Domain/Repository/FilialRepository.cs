/*
 * Finds branches that have card transactions to extract over a date range, using Dapper on
 * connections from the factory. ObterFilialExtracao turns a configured day count into a range
 * ending at the given date and passes it to ObterFilialExtracaoPorData, which lists each matching
 * branch once. ObterFilialEmissao instead lists each branch and emission-date pair that has no
 * single-day row in the sent-header table. Each query opens and disposes its own connection, and
 * codes are trimmed in SQL so callers receive them without padding.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Entity.Model;
using Microsoft.Extensions.Configuration;

namespace Beltaro.Erp.Equals.Domain.Repository
{
	public class FilialRepository(IConnectionFactory connectionFactory, IConfiguration configuration) : IFilialRepository
	{
		private readonly IConnectionFactory connectionFactory = connectionFactory;
		private readonly IConfiguration _configuration = configuration;

		public async Task<List<FilialEO>> ObterFilialExtracao(DateTime dataFinal)
		{
			// If AppSettings:DiaMovimentoFilial is missing, the lookup yields null and the count
			// falls back to 1 day.
			var diaMovimentoFilial = _configuration.GetValue<int?>("AppSettings:DiaMovimentoFilial") ?? 1;
			// The start is the end minus that many days, and BETWEEN includes both ends. So a
			// count of 3 turns day 10 into a range from day 7 through day 10, and 0 covers only
			// dataFinal.
			var dataInicial = dataFinal.AddDays(diaMovimentoFilial * -1);

			return await ObterFilialExtracaoPorData(dataInicial, dataFinal);
		}

		public async Task<List<FilialEO>> ObterFilialExtracaoPorData(DateTime dataInicial, DateTime dataFinal)
		{
			// Keeps branches linked to a retail store by FILIAL name whose code has at least one
			// card row (INDICA_CARTAO = 1) emitted in the range. The subquery's GROUP BY only
			// collapses repeated codes before the IN test.
			var query = @"  SELECT 
                                    RTRIM(LTRIM(b.CODIGO_FILIAL)) AS CodigoFilial,
                                    RTRIM(LTRIM(a.COD_FILIAL)) AS CodFilial,
                                    RTRIM(LTRIM(a.FILIAL)) AS Filial
                                FROM 
                                    dbo.FILIAIS a 
                                    INNER JOIN dbo.LOJAS_VAREJO b ON (a.FILIAL = b.FILIAL)
                                WHERE 
                                    a.COD_FILIAL IN
                                        (
                                            SELECT 
                                                a.COD_FILIAL
                                            FROM 
                                                dbo.CTB_CHEQUE_CARTAO a
                                            WHERE 
                                                a.DATA_EMISSAO BETWEEN @dataInicial AND @dataFinal
                                                AND a.INDICA_CARTAO = 1
                                            GROUP BY 
                                                a.COD_FILIAL
                                        )  
                                ORDER BY a.COD_FILIAL";



			// The property names must match the @dataInicial and @dataFinal placeholders, because
			// Dapper binds anonymous-object members by name.
			var parameters = new
			{
				dataInicial,
				dataFinal
			};

			using var connection = connectionFactory.Connection();
			return (await connection.QueryAsync<FilialEO>(query, parameters)).ToList();
		}

		public async Task<List<ExtratorEO>> ObterFilialEmissao(DateTime dataInicial, DateTime dataFinal)
		{
			// The subquery yields one row per branch code and emission date that has card rows in
			// the range. NOT EXISTS then drops a pair only when a header row has both DATA_INICIAL
			// and DATA_FINAL equal to that date, so a header covering several days excludes none
			// of them.
			var query = @"  SELECT 
                                    RTRIM(LTRIM(a.COD_FILIAL)) AS CodFilial, c.DATA_EMISSAO AS DataEmissao
                                FROM dbo.FILIAIS a 
                                    INNER JOIN dbo.LOJAS_VAREJO b ON (a.FILIAL = b.FILIAL) 
                                    INNER JOIN ( 
                                                    SELECT 
                                                        a.COD_FILIAL, a.DATA_EMISSAO 
                                                    FROM 
                                                        dbo.CTB_CHEQUE_CARTAO a 
											            WHERE 
                                                        a.DATA_EMISSAO BETWEEN @dataInicial AND @dataFinal
                                                        AND a.INDICA_CARTAO = 1 
                                                    GROUP BY 
                                                        a.COD_FILIAL, a.DATA_EMISSAO 
                                                ) c ON (a.COD_FILIAL = c.COD_FILIAL) 
                                WHERE NOT EXISTS( 
                                                    SELECT 1 
                                                    FROM 
                                                        dbo.CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO z 
                                                    WHERE 
                                                        a.COD_FILIAL = z.COD_FILIAL 
                                                        AND c.DATA_EMISSAO = z.DATA_INICIAL 
                                                        AND c.DATA_EMISSAO = z.DATA_FINAL 
                                                ) 
                                ORDER BY 
                                    a.COD_FILIAL, c.DATA_EMISSAO ";



			var parameters = new
			{
				dataInicial,
				dataFinal
			};

			using var connection = connectionFactory.Connection();
			return (await connection.QueryAsync<ExtratorEO>(query, parameters)).ToList();
		}
	}
}
