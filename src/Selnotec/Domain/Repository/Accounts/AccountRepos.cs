/*
 * Stores one TransferAccount row per user and appends one TransferAccountLog row per log entry.
 * Reads go through DBConn.ConnString. Saves use DBConn.CurrentConnection: inside a unit of work
 * that connection is already open, so no local transaction is begun or committed. Outside a unit
 * of work, the save opens the connection, wraps the balance write and every log insert in its own
 * SqlTransaction, and disposes the connection afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Domain.Model.Accounts;
using Selnotec.ERP.DAL;

namespace Selnotec.Domain.Repository.Accounts
{
    /// <summary>
    /// 转账账户存于 TransferAccount（UserId, Balance），存取记录存于 TransferAccountLog；
    /// 在工作单元中用其连接和事务，否则自开连接和事务
    /// </summary>
    public class AccountRepos : IAccountRepos
    {
        private const string SelectSql = "select Balance from TransferAccount where UserId=@UserId";
        /// <summary>
        /// An upsert in one batch: it updates the user's row if one exists and inserts it
        /// otherwise.
        /// </summary>
        private const string SaveSql = "if exists(select 0 from TransferAccount where UserId=@UserId) update TransferAccount set Balance=@Balance where UserId=@UserId else insert into TransferAccount(UserId,Balance) values(@UserId,@Balance)";
        /// <summary>
        /// LogTime is set by the database clock, not passed in.
        /// </summary>
        private const string InsertLogSql = "insert into TransferAccountLog(UserId,Amount,DepositDirection,FormCode,PaymentTypeId,Remark,InputMan,LogTime) values(@UserId,@Amount,@DepositDirection,@FormCode,@PaymentTypeId,@Remark,@InputMan,getdate())";

        public T GetByUserId<T>(string userId) where T : TransferAccount
        {
            object balance = SqlHelper.ExecuteScalar(DBConn.ConnString, CommandType.Text, SelectSql, new SqlParameter("@UserId", userId));
            // A missing row or a null Balance returns null. The object built is always a plain
            // TransferAccount, so the cast succeeds only when T is TransferAccount itself.
            return balance == null || balance == DBNull.Value ? null : (T)new TransferAccount(userId, Convert.ToDecimal(balance));
        }

        public void SaveOrCreate(TransferAccount account)
        {
            SqlConnection connection = DBConn.CurrentConnection;
            // Who owns the connection decides who opens it, begins a transaction and disposes it.
            bool ownConnection = !DBConn.IsInUnitOfWork;
            try
            {
                if (ownConnection)
                {
                    connection.Open();
                }
                // Inside a unit of work tran stays null, and the statements rely on the
                // transaction the connection already runs under.
                SqlTransaction tran = ownConnection ? connection.BeginTransaction() : null;
                // The balance is written before the logs. Commit comes only after the last insert,
                // so if any statement throws, Commit is skipped and disposing the connection rolls
                // back the open transaction.
                Execute(connection, tran, SaveSql, new SqlParameter("@UserId", account.UserId), new SqlParameter("@Balance", account.Balance));
                // Logs is not cleared after saving, so saving the same instance again inserts its
                // entries again.
                foreach (AccountLog log in account.Logs)
                {
                    // Null text values become DBNull.Value, because a parameter whose value is
                    // null is not sent as a database null.
                    Execute(connection, tran, InsertLogSql,
                        new SqlParameter("@UserId", account.UserId),
                        new SqlParameter("@Amount", log.Amount),
                        new SqlParameter("@DepositDirection", log.DepositDirection),
                        new SqlParameter("@FormCode", (object)log.FormCode ?? DBNull.Value),
                        new SqlParameter("@PaymentTypeId", (object)log.PaymentTypeId ?? DBNull.Value),
                        new SqlParameter("@Remark", (object)log.Remark ?? DBNull.Value),
                        new SqlParameter("@InputMan", (object)log.InputMan ?? DBNull.Value));
                }
                if (tran != null)
                {
                    tran.Commit();
                }
            }
            finally
            {
                if (ownConnection)
                {
                    // A connection owned by a unit of work stays open for its owner.
                    connection.Dispose();
                }
            }
        }

        private static void Execute(SqlConnection connection, SqlTransaction tran, string sql, params SqlParameter[] parameters)
        {
            // Chooses the overload: on a transaction when one was begun, otherwise directly on the
            // connection.
            if (tran != null)
            {
                SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql, parameters);
            }
            else
            {
                SqlHelper.ExecuteNonQuery(connection, CommandType.Text, sql, parameters);
            }
        }
    }
}
