/*
 * Inserts, deletes and lists the suit rows of an order, with each method calling one stored
 * procedure. Each method gets the procedure's parameters from SqlHelperParameterCache and fills
 * them by position, so the values must follow the order in which the procedure declares its
 * parameters. Add runs on CurrentConnection, while every other method opens a connection from
 * connString.
 */
using System;
using System.Data;

using Selnotec.ERP.DAL;

using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单套装数据访问
    /// </summary>
    public class OrderSuitData : DalBase
    {
        /// <summary>
        /// 插入套装订单信息
        /// </summary>
        /// <param name="pFormCode">订单编号</param>
        /// <param name="pSuitRowNo">套装行号</param>
        /// <param name="pSuitCode">商品代码</param>
        /// <param name="pVPrice">惟品价</param>
        /// <param name="pPrice">吊牌价</param>
        public void Add(Int64 pFormCode, int pSuitRowNo, string pSuitCode, string pSuitName, decimal pVPrice, decimal pPrice)
        {
            this.d = "ProcOrderSuitInsert";
            // GetSpParameterSet discovers the procedure's parameters on first use and caches them;
            // positions 0 to 5 receive pFormCode, pSuitRowNo, pSuitCode, pSuitName, pVPrice and
            // pPrice in that order.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parameters[0].Value = pFormCode;
            parameters[1].Value = pSuitRowNo;
            parameters[2].Value = pSuitCode;
            parameters[3].Value = pSuitName;
            parameters[4].Value = pVPrice;
            parameters[5].Value = pPrice;
            // Unlike the other methods, this runs on CurrentConnection, so the insert shares the
            // connection held by the base class instead of opening its own from connString.
            SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.StoredProcedure, this.d, parameters);
        }

        /// <summary>
        /// 删除套装
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="pSuitRowNo"></param>
        /// <param name="pSuitCode"></param>
        public void Delete(Int64 pFormCode, int pSuitRowNo, string pSuitCode)
        {
            this.d = "ProcOrderSuitDelete";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parameters[0].Value = pFormCode;
            parameters[1].Value = pSuitRowNo;
            // This procedure is given the form code, row number and suit code; the Delete(Int64)
            // overload below passes only the form code to a separate procedure.
            parameters[2].Value = pSuitCode;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.d, parameters);
        }

        /// <summary>
        /// 删除订单套装明细
        /// </summary>
        /// <param name="pFormCode"></param>
        public void Delete(Int64 pFormCode)
        {
            d = "ProcOrderSuitDeleteByFormCode";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parameters[0].Value = pFormCode;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, d, parameters);
        }

        /// <summary>
        /// 根据ID取订单套装明细
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public DataSet ListByFormCode(Int64 pFormCode)
        {
            this.d = "ProcOrderSuitSelectByFormCode";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parameters[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.d, parameters);
        }

        /// <summary>
        /// Differs from ListByFormCode only in the procedure it calls; both take the form code as
        /// their single parameter at position 0.
        /// </summary>
        public DataSet ListByFormCodeFromOrderDetail(Int64 pFormCode)
        {
            this.d = "ProcOrderSuitSelectByOrderDetail";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parameters[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.d, parameters);
        }
    }
}
