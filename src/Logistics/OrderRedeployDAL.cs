/*
 * Runs the stored procedures that move redeploy (transfer) orders between states, and lists the
 * redeploy codes finished within a time span. AuotoRedeploy reads a flag back through an output
 * parameter. RedeployComplete and RedeployCancelForOrder take no input and return nothing.
 * GetRedeployCode builds a comma-separated code list inside one SQL batch.
 */
using System;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;

namespace Selnotec.ERP.DAL.Logistics
{
	public class OrderRedeployDAL : DalBase
	{
		/// <summary>
		/// 支持应急转仓，调货自动确认执行
		/// </summary>
		/// <returns></returns>
		public bool AuotoRedeploy()
		{
			sqlstr = "ProcRedeployAutoToDifferentHouse";
			// The parameter set is discovered from the procedure's own declaration. This code
			// assumes the first declared parameter is the flag it reads back.
			SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, sqlstr);
			// Set to Output before running, so the value the procedure writes is copied back into
			// prams[0] after ExecuteNonQuery returns.
			prams[0].Direction = ParameterDirection.Output;            
			SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlstr, prams);
			return Convert.ToBoolean(prams[0].Value);
		}

		/// <summary>
		/// 状态为执行中的调货单转为完成(针对客户自送和发货部库型)
		/// </summary>
		public void RedeployComplete()
		{
			sqlstr = "ProcDifferenceRedeployAutoConvertStaus";
			SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlstr);
		}

		/// <summary>
		/// 状态为执行中修改配送方式、客户自送(非并单)转完成
		/// </summary>
		public void RedeployCancelForOrder()
		{
			sqlstr = "ProcRedeployCancelForOrder";
			SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlstr);
		}
        /// <summary>
        /// 根据时间段查找该时间段内完成的调货单号
        /// </summary>
        /// <param name="beginTime">调货开始时间</param>
        /// <param name="endTime">调货结束时间</param>
        /// <returns></returns>
        public string GetRedeployCode(string beginTime, string endTime)
        {
            // T-SQL string aggregation: for each matching row, ISNULL(@RedeployCode+',','') is
            // empty on the first row and "list," afterwards, so codes A1 and A2 give "A1,A2" with
            // no leading comma. Empty codes are skipped, and the final ISNULL turns "no rows" into
            // an empty string.
            sqlstr = "declare\t@RedeployCode varchar(max) " +
                      "SELECT @RedeployCode=ISNULL(@RedeployCode+',','')+redeploycode " +
                      "FROM orderredeploy WHERE redeploycode<>''  AND redeployTime " +
                      "BETWEEN @BeginTime AND @EndTime " +
                      "SELECT ISNULL(@RedeployCode,'') as RedeployCodeList";
            // Both bounds are strings that SQL Server converts when comparing with redeployTime.
            // The BETWEEN is inclusive.
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime) };
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["RedeployCodeList"].ToString();
            }
            // The final SELECT always yields one row, so this return is a fallback for an empty
            // table.
            return "";
        }
	}
}
