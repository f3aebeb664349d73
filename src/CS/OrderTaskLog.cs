/*
 * Reads and writes work-order log rows and updates two columns of the OrderTask table, all through
 * SqlHelper on the inherited connString. Insert and ListByTaskID call stored procedures whose
 * parameter arrays come from SqlHelperParameterCache and are filled by position. UpdateTile and
 * UpdateReplyCount run inline parameterized SQL instead. The inherited commandText field is
 * overwritten by each procedure-based method just before it is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.CS;

namespace Selnotec.ERP.DAL.CS
{
    public class OrderTaskLog : DalBase
    {
        /// <summary>
        /// 工单日志
        /// </summary>
        /// <param name="log"></param>
        public void Insert(CSWorkLogInfo log)
        {
            commandText = "ProcOrderTaskLogInsert";
            // The cached set lists the procedure's parameters in declared order, so indexes 0 to 4
            // must keep matching that order or values land in the wrong columns.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = log.WorkID;
            parms[1].Value = log.Oper;
            parms[2].Value = log.DeliverTo;
            parms[3].Value = log.ActionDescription;
            parms[4].Value = log.Comment;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }

        /// <summary>
        /// 根据工单编号查询工单日志信息
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public List<CSWorkLogInfo> ListByTaskID(long taskID)
        {
            commandText = "ProcOrderTaskLogSelectByTaskID";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = taskID;
            List<CSWorkLogInfo> lst = new List<CSWorkLogInfo>();
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, commandText, parms))
            {
                while (dr.Read())
                {
                    CSWorkLogInfo csl = new CSWorkLogInfo();
                    // A direct unboxing cast only succeeds for a bigint value; a DBNull or any
                    // other type throws InvalidCastException.
                    csl.LogID = (long)dr["LogID"];
                    // DBNull.ToString() yields an empty string, so null text columns come back as
                    // "" rather than null.
                    csl.ActionDescription = dr["ActionDesp"].ToString();
                    csl.Comment = dr["Comment"].ToString();
                    csl.DeliverTo = dr["DeliverTo"].ToString();
                    csl.Oper = dr["Oper"].ToString();
                    csl.OperName = dr["OperName"].ToString();
                    csl.LogTime = Convert.ToDateTime(dr["LogTime"]);
                    // WorkID is set from the argument, not from the row, so every item in the list
                    // carries the same id text.
                    csl.WorkID = taskID.ToString();
                    lst.Add(csl);
                }
            }
            // With no matching rows the result is an empty list, never null.
            return lst;
        }

        public void UpdateTile(string TaskID, string Title)
        {
            // A null argument is sent as "", so a null TaskID matches rows whose TaskID is empty
            // rather than rows where it is NULL.
            string sql = "update OrderTask set Title1=@Title where TaskID=@TaskID";
            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@Title", Title ?? string.Empty),
                new SqlParameter("@TaskID", TaskID ?? string.Empty)
            };
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, parms);
        }

        public void UpdateReplyCount(string TaskID)
        {
            // The increment happens inside the UPDATE, so two calls add two even when they run at
            // once; an unknown TaskID changes nothing and raises no error.
            string sql = "update OrderTask set ReplyCount=ReplyCount+1 where TaskID=@TaskID";
            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@TaskID", TaskID ?? string.Empty)
            };
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, parms);
        }
    }
}
