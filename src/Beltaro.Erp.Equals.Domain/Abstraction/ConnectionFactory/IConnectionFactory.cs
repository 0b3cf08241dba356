/*
 * Hands out database connections as IDbConnection objects to whatever code needs one.
 */
using System.Data;

namespace Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory
{
    public interface IConnectionFactory
    {
        IDbConnection Connection();
    }
}
