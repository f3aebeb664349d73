/*
 * Writes order operation log rows and lists them per order. One Add writes a single entry through
 * a stored procedure with a hand-built parameter list. The other writes all logs carried by an
 * order in one batched SQL text that first reads the order's current status. Both Add overloads
 * run on CurrentConnection, while ListByFormCode uses connString.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.DAL.Order
{
    public class OrderLog : DalBase
    {
        #region Add

        /// <summary>
        /// Builds the four parameters in the order Add indexes them, so positions 0 to 3 are form
        /// code, operator, IP and log text.
        /// </summary>
        private static SqlParameter[] BuildAddLogSqlParameters()
        {
            List<SqlParameter> Paramters = new List<SqlParameter>();
            SqlParameter param_pFormCode = new SqlParameter("@FormCode", SqlDbType.BigInt);
            Paramters.Add(param_pFormCode);
            SqlParameter param_pOperater = new SqlParameter("@Operater", SqlDbType.NVarChar);
            Paramters.Add(param_pOperater);
            SqlParameter param_pIP = new SqlParameter("@IP", SqlDbType.NVarChar);
            Paramters.Add(param_pIP);
            SqlParameter param_pLogTxt = new SqlParameter("@LogTxt", SqlDbType.NVarChar);
            Paramters.Add(param_pLogTxt);
            return Paramters.ToArray();
        }

        public void Add(long pFormCode, string pOperater, string pIP, string pLogTxt)
        {
            string proc = string.Format("ProcOrderLogInsertSub");
            SqlParameter[] parameters = BuildAddLogSqlParameters();
            parameters[0].Value = pFormCode;
            parameters[1].Value = pOperater;
            parameters[2].Value = pIP;
            parameters[3].Value = pLogTxt;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, proc, parameters);

        }

        /// <summary>
        /// 添加订单操作日志
        /// </summary>
        /// <param name="order"></param>
        public void Add(OrderInfo order)
        {
            // A null order or an empty log list returns before any SQL is built, so nothing is
            // sent to the database.
            if (order == null || order.Logs == null || order.Logs.Count <= 0) return;
            StringBuilder sql = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@FormCode", (object)order.Id));
            // The status is read once before all inserts, so every log row in the batch gets the
            // same StatusID; if no order row matches, @status stays NULL.
            sql.AppendLine("declare @status int");
            sql.AppendLine("select @status=Status from OrderForm where FormCode=@FormCode");
            int index = 0;
            foreach (OrderLogInfo log in order.Logs)
            {
                // Each log gets its own numbered parameter names, so two logs produce @Oper0,
                // @Ip0, @LogTxt0, @Oper1, @Ip1 and @LogTxt1 plus the shared @FormCode, seven
                // parameters in all; the log type is written into the text as its integer value.
                sql.AppendLine(string.Format(
                    "INSERT INTO OrderLog(FormCode,Operater,IP,LogTxt,LogTime,StatusID,LogType) VALUES(@FormCode,@Oper{0},@Ip{0},@LogTxt{0},getdate(),@status,'{1}')",
                    index, ((int)log.LogType)));
                // A null operator, IP or text is stored as an empty string rather than NULL.
                parameters.Add(new SqlParameter("@Oper" + index, (object)log.Oper ?? string.Empty));
                parameters.Add(new SqlParameter("@Ip" + index, (object)log.Ip ?? string.Empty));
                parameters.Add(new SqlParameter("@LogTxt" + index, (object)log.LogTxt ?? string.Empty));
                index++;
            }
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql.ToString(), parameters.ToArray());
        }

        #endregion

        public DataSet ListByFormCode(long pFormCode)
        {
            string proc = "ProcOrderLogSelectByFormCode";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            parameters[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, parameters);
        }


    }
}
