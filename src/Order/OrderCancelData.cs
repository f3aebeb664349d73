/*
 * Records an order cancellation by passing form code, operator, IP, reason ID and reason text, by
 * position, to the ProcOrderCancelInsert stored procedure.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    public class OrderCancelData : DalBase
    {
         #region Add()
        public void Add(long pFormCode,string pOperater,string pIP,string pReasonID,string pReason,DateTime pCreateTime)
        {
            SPNAME = "ProcOrderCancelInsert";

            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);

            parameter[0].Value = pFormCode;
            parameter[1].Value = pOperater;
            parameter[2].Value = pIP;
            parameter[3].Value = pReasonID;
            // The reason is cut to at most 300 characters; for example, a 450-character reason is
            // stored as its first 300.
            parameter[4].Value = pReason.Substring(0, pReason.Length < 300 ? pReason.Length : 300);   //过长字符存储异常
         
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion
    }
}
