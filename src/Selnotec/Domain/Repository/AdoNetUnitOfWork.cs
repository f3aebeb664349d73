/*
 * Opens a TransactionScope. If no unit of work has stored a connection yet, it also opens one
 * connection inside that scope and stores it in NeutralContext, so nested units reuse the outer
 * connection and join the outer scope. Only the instance that created the connection removes and
 * disposes it. Every instance disposes its own scope, so each nested unit must call Complete for
 * the outer one to commit.
 */
using System.Data.SqlClient;
using System.Transactions;
using Selnotec.Util.Context;

namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 工作单元：在一个事务范围内打开一个连接，并以 NC_UNITOFWORK_TRANSACTION_CONNECTION 放入上下文，
    /// 其间 DBConn.CurrentConnection 都取这个连接。已有工作单元时沿用其连接和事务。
    /// 释放时把连接移出上下文并关闭；Complete 过则提交，否则回滚。
    /// </summary>
    public class AdoNetUnitOfWork : IUnitOfWork
    {
        private const string ConnectionKey = "NC_UNITOFWORK_TRANSACTION_CONNECTION";

        private readonly TransactionScope scope;
        private readonly SqlConnection connection;

        public AdoNetUnitOfWork(string connString)
        {
            // The scope exists before the connection opens, so Open enlists the connection in it.
            scope = new TransactionScope(TransactionScopeOption.Required);
            if (NeutralContext.Get(ConnectionKey) == null)
            {
                connection = new SqlConnection(connString);
                try
                {
                    connection.Open();
                }
                catch
                {
                    // If Open fails, both the connection and the scope are released before
                    // rethrowing, so no scope stays ambient on this thread.
                    connection.Dispose();
                    scope.Dispose();
                    throw;
                }
                NeutralContext.Put(ConnectionKey, connection);
            }
        }

        public void Complete()
        {
            scope.Complete();
        }

        public void Dispose()
        {
            if (connection != null)
            {
                // Cleared before disposal so later lookups do not find a disposed connection.
                NeutralContext.Put(ConnectionKey, null);
                connection.Dispose();
            }
            scope.Dispose();
        }
    }
}
