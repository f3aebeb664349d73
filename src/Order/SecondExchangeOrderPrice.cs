/*
 * Wraps the stored procedures of the order second-exchange price flow: recording an adjusted
 * price, reading orders and details for finance review, recording the finance result, and changing
 * an order's operation state. Most methods load the procedure's parameter list from
 * SqlHelperParameterCache and fill it by position on a connection from connString.
 * ExamineAndApprove instead builds named parameters with an output value and runs on
 * CurrentConnection.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 二次交换订单。
    /// </summary>
    public class SecondExchangeOrderPrice:DalBase
    {
        /// <summary>
        /// Holds the name of the procedure the current call is about to run; every method
        /// overwrites it before use, so it carries nothing from one call to the next.
        /// </summary>
        private string queryText=string.Empty;
       
        //主要用于调价供二次交换表单，既易销订单使用初
        public void InsertSecondExchangePrice(string orderId,string productId,decimal price,string operationType,int stateValue,string userName,string remark,int presentPoint)
        {
            queryText = "ProcOrderSecondExchangePriceInsert1";

            // Positions follow the procedure's declared parameter order, so indexes 0 to 7 must be
            // realigned if that procedure gains, loses or reorders a parameter.
            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = orderId;
            parameterSet[1].Value = productId;
            parameterSet[2].Value = price;
            parameterSet[3].Value = operationType;
            parameterSet[4].Value = stateValue;
            parameterSet[5].Value = userName;
            parameterSet[6].Value = remark;
            parameterSet[7].Value = presentPoint;
            SqlHelper.ExecuteNonQuery(connString,CommandType.StoredProcedure,queryText,parameterSet);
        }
        /// <summary>
        /// 根据订单号获取调价信息
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet GetDetailWithForOrder(string formCode)
        {
            queryText = "ProcOSEWaitChangePriceOrderDetail";

            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            // Only the first position is filled. The cache discovers the parameter list from the
            // database on the first call for a procedure name and reuses it afterwards.
            parameterSet[0].Value = formCode;

            DataSet ds = new DataSet();
            ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, queryText, parameterSet);

            return ds;
        }
        /// <summary>
        /// 根据时间和订单类型获取财务审核和财务审批的订单信息。
        /// </summary>
        /// <param name="dateFrom">开始时间</param>
        /// <param name="dateTo">结束时间</param>
        /// <param name="orderType">订单类型（财务审核，财务审批）</param>
        /// <param name="orderId">订单号</param>
        /// <returns>符合条件的订单DataSet。</returns>
        public DataSet FinanceExamineAndApproveOrderInfo(DateTime dateFrom, DateTime dateTo, string orderType, string orderId)
        {
            queryText = "ProcOrderSecondExchangeGetOrderInfo";

            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = dateFrom;
            parameterSet[1].Value = dateTo;
            parameterSet[2].Value = orderType;
            // A null order number is sent as an empty string.
            parameterSet[3].Value = orderId??"";

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, queryText, parameterSet);

            return ds;
        }
        /// <summary>
        /// 获取财务审核和财务审批的订单的明细信息
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <returns></returns>
        public DataSet FinanceExamineAndApproveOrderDetail(string formCode)
        {

            queryText = "ProcOrderSecondExchangeFinanceGetDetail";

            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = formCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, queryText, parameterSet);
        }
        /// <summary>
        /// 财务审核与审批。
        /// </summary>
        /// <param name="formCode">订单编号。</param>
        /// <param name="result">审核结果。</param>
        /// <param name="remark">[注释]。</param>
        public string ExamineAndApprove(string formCode, int result, string remark)
        {
            queryText = "ProcOSEFinanceExamineAndApprove1";

            // The procedure reports its outcome through @rs, which is read once the call returns,
            // converted to an integer and returned as its decimal text, so 1 becomes "1".
            SqlParameter rs = new SqlParameter("@rs", SqlDbType.Int);
            rs.Direction = ParameterDirection.Output;

            SqlParameter[] parameterSet ={
                                    new SqlParameter("@formCode",formCode),
                                    new SqlParameter("@result",result),
                                    new SqlParameter("@remark",remark),
                                    rs
                                    };

            // Unlike the other methods, this call runs on CurrentConnection rather than a
            // connection opened from connString.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, queryText, parameterSet);

            return Convert.ToInt32(rs.Value).ToString();
        }
        /// <summary>
        /// 将未确定的订单状态变成不确定，则为了返回购物车时判断是否有纪名，则有纪名改成不确定返回。
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <param name="stateValue">操作类型（变不确定，返回，修改提交）</param>
        public void ChangeOrderOperationState(string formCode, int stateValue)
        {
            queryText = "ProcChangeOrderOperationState";

            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = formCode;
            parameterSet[1].Value = stateValue;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, queryText, parameterSet);
        }
    }
}
