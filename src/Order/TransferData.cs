/*
 * Runs two stored procedures for transfer records through SqlHelper: List returns every row the
 * list procedure yields as a DataSet, and Add inserts one record and reports the outcome through a
 * fourth procedure parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Order;
using Selnotec.ERP.Common.Data;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Order
{
    public class TransferData : DalBase
    {
        public TransferData()
        { 
        }

        #region 物流信息配置
        
        /// <summary>
        /// 物流信息查询列表
        /// </summary>
        /// <returns></returns>
        public DataSet List()
        {
            cmdText = "ProcTransferList";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText);
        }

        /// <summary>
        /// 物流信息添加
        /// </summary>
        /// <returns></returns>
        public bool Add(string mTransferID, string mTransferWay, decimal mTransferPrice)
        {
            cmdText = "ProcTransferInsert";
            // The cached parameter set follows the procedure's declared order, so indexes 0 to 2
            // must match mTransferID, mTransferWay and mTransferPrice.
            SqlParameter[] arr2 = SqlHelperParameterCache.GetSpParameterSet(connString, this.cmdText);
            arr2[0].Value = mTransferID;
            arr2[1].Value = mTransferWay;
            arr2[2].Value = mTransferPrice;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, arr2);
            // Index 3 is read after execution because the procedure fills it in.
            return Convert.ToBoolean(arr2[3].Value);
        }

		#endregion
	}
}
