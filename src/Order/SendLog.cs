/*
 * Writes and reads send-log entries: Add inserts one entry through a stored procedure on the main
 * connection, and GetBySendCode returns every entry for a send code in ascending LogID order.
 */
namespace Selnotec.ERP.DAL.Order
{
    #region 命名空间
    using System.Data;
    using System.Data.SqlClient;

    using Microsoft.ApplicationBlocks.Data;
    #endregion 命名空间


    public class SendLog : DalBase
    {

        #region 增加系统操作日志

        /// <summary>增加系统操作日志
        /// </summary>
        public void Add(long pFormCode, string pSendCode, string pOperater, string pIP, string pLogTxt, int typeID)
        {
            mProcName = "ProcSendLogInsert";
            // Values are assigned by index, so the six arguments must stay in the order the
            // procedure declares its parameters.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, mProcName);
            parameters[0].Value = pFormCode;
            parameters[1].Value = pSendCode;
            parameters[2].Value = pOperater;
            parameters[3].Value = pIP;
            parameters[4].Value = pLogTxt;
            parameters[5].Value = typeID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, mProcName, parameters);
        }

        #endregion 增加系统操作日志
        public DataSet GetBySendCode(string sendCode)
        {
            const string sql = "SELECT LogID,Operater,IP,LogTxt,LogTime FROM SendLog WHERE sendCode=@SendCode";
            mProcName = sql + " ORDER BY LogID ASC";
            SqlParameter parameter = new SqlParameter("@SendCode", SqlDbType.VarChar);
            // A null send code is sent as an empty string, so it matches only rows whose code is
            // empty instead of failing.
            parameter.Value = (object)sendCode ?? string.Empty;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, mProcName, parameter);
        }
    }

}
