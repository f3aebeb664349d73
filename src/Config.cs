/*
 * Reads and writes configuration values through stored procedures, each call on its own connection
 * from connString. Every method fetches the procedure's parameter list from
 * SqlHelperParameterCache, fills it by position and runs it. Add and Edit return nothing, while
 * View and ViewFreeTransferByOrderTime turn a scalar result into a string or a decimal.
 */
using System;
using Selnotec.ERP.Common;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;

namespace Selnotec.ERP.DAL
{
    public class Config : DalBase    
    {
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="configId"></param>
        /// <param name="configValue"></param>
        public void Add(string configId, string configValue)
        {
            string proc = string.Format("ProcConfigInsert");
            // The cached set follows the procedure's declared parameter order, so index 0 must be
            // the id and index 1 the value; reordering the procedure's parameters would swap them
            // without any error.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            parameters[0].Value = configId;
            parameters[1].Value = configValue;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, parameters);            
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="configId"></param>
        /// <param name="configValue"></param>
        public void Edit(string configId, string configValue)
        {
            string proc = string.Format("ProcConfigUpdate");
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            parameters[0].Value = configId;
            parameters[1].Value = configValue;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, parameters);
        }

        /// <summary>
        /// 查看
        /// </summary>
        /// <param name="configId"></param>
        /// <returns></returns>
        public string View(string configId)
        {
            string proc = string.Format("ProcConfigView");
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            parameters[0].Value = configId;
            object o = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, proc, parameters);
            // No row yields null, which becomes an empty string; a NULL column yields DBNull,
            // whose ToString is also empty, so both cases return "".
            return o == null ? string.Empty : o.ToString();
        }

        /// <summary>
        /// 选择免运费设置，为空则为默认免运费
        /// </summary>
        /// <param name="orderTime">订单时间</param>
        /// <returns></returns>
        public decimal ViewFreeTransferByOrderTime(DateTime orderTime)
        {
            string proc = string.Format("ProcConfigViewFreeTransferByOrderTime");
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            parameters[0].Value = orderTime;
            object o = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, proc,parameters);
            // A missing row and a NULL value both give 0; otherwise the scalar is converted, so a
            // stored 99 returns 99m.
            return o == null || o == DBNull.Value ? 0 : Convert.ToDecimal(o);
        }

    }
}
