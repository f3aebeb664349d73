/*
 * Works on the OrderNoSendBack log and its status codes. It lists the status choices, edits a log
 * entry through a procedure that reports success, and queries entries through a procedure with two
 * modes. It also fetches the log rows of one order number. All statements run through SqlHelper
 * with the inherited connString and the field d.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.ThirdExpress
{
    /// <summary>
    /// 已出库未配送退回日志DAL
    /// </summary>
   public class NoSendReject:DalBase
    {
        public NoSendReject()
        {
        }

        /// <summary>
        /// 退件日志状态
        /// </summary>
        /// <returns></returns>
        public DataSet BindStatus()
        {
            // Reads the codes of one CodeType from StatusCodeInfo, ordered by OrderBy, to serve as
            // the log's status choices.
            d = @"select CodeNo,CodeDesc from StatusCodeInfo where CodeType = '已出库未配送退回状态' order by OrderBy";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        /// <summary>
        /// 编辑 已出库未配送退回记录
        /// </summary>
        public Boolean Edit(int iIndex, Int64 lFormCode, int iStatus, string strRemarkLog, string strRemarkHouse, string strBackLoger, string strInnHouser, string strServiceMan)
        {
            d = "ProcOrderNoSendBackEdit";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = iIndex;
            spParameterSet[1].Value = lFormCode;
            spParameterSet[2].Value = iStatus;
            spParameterSet[3].Value = strRemarkLog;
            spParameterSet[4].Value = strRemarkHouse;
            spParameterSet[5].Value = strBackLoger;
            spParameterSet[6].Value = strInnHouser;
            spParameterSet[7].Value = strServiceMan;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);

            // Success comes from output parameter 8, read after the call; Convert.ToBoolean throws
            // InvalidCastException if the procedure leaves it DBNull.
            return Convert.ToBoolean(spParameterSet[8].Value);
        }

        /// <summary>
        /// 查询已出库未配送退回订单  组合条件也需要根据参数正在多个不同的查询方式
        /// </summary>
        /// <param name="iIndex">操作方式标志 1是订单查询  2是组合条件查询</param>
        /// <param name="lFormCode">订单号</param>
        /// <param name="iStatus">退件状态</param>
        /// <param name="strRemarkLog">退件日志备注</param>
        /// <param name="strRemarkHouse">配送公司备注信息</param>
        /// <param name="dtTimeBegin">查询日期开始时间</param>
        /// <param name="dtTimeEnd">查询日期结束时间</param>
        /// <param name="iTimeType">查询时间类型</param>
        /// <returns></returns>
        public DataSet Query(int iIndex, Int64 lFormCode, int iStatus, string strRemarkLog, string strRemarkHouse, DateTime dtTimeBegin, DateTime dtTimeEnd, int iTimeType)
        {
            d = "ProcOrderNoSendBackQuery";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            // All eight inputs are sent whatever the mode is; the procedure decides which ones
            // apply, so callers must still supply values for the unused ones.
            spParameterSet[0].Value = iIndex;
            spParameterSet[1].Value = lFormCode;
            spParameterSet[2].Value = iStatus;
            spParameterSet[3].Value = strRemarkLog;
            spParameterSet[4].Value = strRemarkHouse;
            spParameterSet[5].Value = dtTimeBegin;
            spParameterSet[6].Value = dtTimeEnd;
            spParameterSet[7].Value = iTimeType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, spParameterSet);    
        }

        /// <summary>
        /// 判断订单是否存在退件日志信息
        /// </summary>
        /// <param name="lFormCode"></param>
        /// <returns></returns>
        public DataSet IfOrderNoSendBack(Int64 lFormCode)
        {
            // lFormCode is an Int64, so the concatenated text can only be a number; an order with
            // no log rows yields an empty first table, not null.
            d = @"select * from OrderNoSendBack where formcode = " + lFormCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);  
        }
    }
}
