/*
 * Ignores the definition and opens an AdoNetUnitOfWork on DBConn.ConnString. ServiceLocator hands
 * it out under the name adoNetUnitOfWorkFactory.
 */
using Selnotec.ERP.DAL;
using Selnotec.Services;

namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 开启基于 ADO.NET 连接的工作单元，连接取主库的连接字符串
    /// </summary>
    public class AdoNetUnitOfWorkFactory : IUnitOfWorkFactory
    {
        public IUnitOfWork GetInstance(UnitOfWorkDefinition definition)
        {
            return new AdoNetUnitOfWork(DBConn.ConnString);
        }
    }
}
