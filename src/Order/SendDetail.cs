/*
 * Writes and reads delivery-note lines: it adds product lines and special-price suits under a send
 * code, clears them, and lists them by send code, return code or form code through stored
 * procedures whose cached parameter lists are filled by position. Two methods build SQL text
 * instead. One lists completed outbound lines for a product, with an optional day range and
 * warehouse filter, and the other totals quantities over a list of send codes. Every call opens
 * its own connection from connString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Selnotec.ERP.Model;
using System.Transactions;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 送货通知单明细。
    /// </summary>
    public class SendDetail : DalBase
    {
        // 添加送货通知单明细。
        public void Add(string pSendCode, string pProductCode, string pProductName, string pUnit, string pSize, int pAmount, decimal pSellPrice, int pPremiumID, string pSuitCode, int pSuitRowNo)
        {
            queryText = "ProcSendDetailInsert2";

            // The ten indexes must match the declared order of ProcSendDetailInsert2's parameters;
            // adding or reordering one there shifts every value here.
            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = pSendCode;
            parameterSet[1].Value = pProductCode;
            parameterSet[2].Value = pProductName;
            parameterSet[3].Value = pUnit;
            parameterSet[4].Value = pSize;
            parameterSet[5].Value = pAmount;
            parameterSet[6].Value = pSellPrice;
            parameterSet[7].Value = pPremiumID;
            parameterSet[8].Value = pSuitCode;
            parameterSet[9].Value = pSuitRowNo;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, queryText, parameterSet);
        }

        /// <summary>
        /// 添加送货通知项下的一套特价品。
        /// </summary>       
        public void AddSuit(
            string pSendCode
            , int pSuitRowNo
            , string pSuitCode
            , string pSuitName
            , decimal pVPrice, decimal pPrice)
        {
            queryText = "ProcSendSuitInsert";
            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = pSendCode;
            parameterSet[1].Value = pSuitRowNo;
            parameterSet[2].Value = pSuitCode;
            parameterSet[3].Value = pSuitName;
            parameterSet[4].Value = pVPrice;
            parameterSet[5].Value = pPrice;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, queryText, parameterSet);
        }

        //打印换货出库单明细信息
        public DataSet GetLatestChangeOut(long pFormCode)
        {
            queryText = "ProcSendDetailSelectLatestChange";
            SqlParameter[] parameterSet =SqlHelperParameterCache.GetSpParameterSet(connString,queryText);

            parameterSet[0].Value=pFormCode;

            return SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,queryText,parameterSet);
        }

        /// <summary>
        /// 取送货通知单明细。
        /// </summary>
        public DataSet ListBySendCode(string pSendCode)
        {
            queryText="ProcSendDetailSelectBySendCode";

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            parameterSet[0].Value=pSendCode;

            return SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,queryText,parameterSet);
        }

        /// <summary>
        /// 取换货单送货明细
        /// </summary>
        /// <param name="pReturnsCode"></param>
        /// <returns></returns>
        public DataSet ListByChangeOut(string pReturnsCode)
        {
            // The brackets are part of the text handed both to the parameter cache and to the
            // execution, so both lookups use the same quoted procedure name.
            queryText = "[ProcSendDetailSelectByChangeOut]";

            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);
            parameterSet[0].Value = pReturnsCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, queryText, parameterSet);
        }

        /// <summary>
        /// 清空送货明细
        /// </summary>
        /// <param name="pSendCode"></param>
        public void Clear(string pSendCode)
        {
            queryText = "ProcSendDetailClear";
            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = pSendCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, queryText, parameterSet);
        }

        /// <summary>
        /// 根据商品编码查询商品出库信息
        /// </summary>
        /// <param name="productCode">商品编码</param>
        /// <param name="checkTime">是否按时间查询</param>
        /// <param name="beginTime">查询开始时间</param>
        /// <param name="endTime">查询结束时间</param>
        /// <param name="houseCode">出库房</param>
        /// <returns></returns>
        public DataSet ListDetailByCondition(string productCode, bool checkTime, DateTime beginTime, DateTime endTime, string houseCode)
        {
            // Status=2 limits results to SendForm rows in that state, and the inner joins drop
            // lines whose form has no matching OutStock row or whose input person has no Employee
            // row.
            queryText = @"select ProductCode,ProductName,Size,FormCode,Amount,SendTime,InputMan,EmployeeName InputManName,
SendForm.HouseCode as HouseCode from SendForm,SendDetail ,Employee e,OutStock  where SendForm.SendCode=SendDetail.SendCode 
and SendForm.OutStockCode=OutStock.OutStockCode and OutStock.InputMan=e.EmployeeNo and Sendform.Status=2";
            queryText = queryText + " and Productcode=@productCode";
            // A null product code is bound as an empty string, which matches only rows whose code
            // is empty.
            var parameters = new List<SqlParameter> { new SqlParameter("@productCode", (object)productCode ?? string.Empty) };

            // With checkTime, a send is kept when its day is on or after beginTime's day and on or
            // before endTime's day, so both ends count and times of day are ignored. Equal begin
            // and end days return that single day.
            if (checkTime)
            {
                // DateTime values are written in the ISO 8601 form and compared by whole days
                // through datediff.
                queryText += string.Format(" and  datediff(d,'{0}',SendTime)>=0 and datediff(d,'{1}',SendTime)<=0", beginTime.ToString("s"), endTime.ToString("s"));
            }
            // A null or empty houseCode leaves the warehouse unfiltered.
            if (!string.IsNullOrEmpty(houseCode))
            {
                queryText = queryText + " and SendForm.HouseCode=@houseCode";
                parameters.Add(new SqlParameter("@houseCode", houseCode));
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText, parameters.ToArray());
        }

        /// <summary>
        /// 根据出库单号数组统计出库单商品数据
        /// </summary>
        /// <param name="arrSendCode">出库单数组</param>
        /// <returns></returns>
        public DataSet StatDetailBySendCodeArray(ArrayList arrSendCode)
        {

            string sendCodeArrStr = "";
            var parameters = new List<SqlParameter>();
            // Each item becomes its own parameter, @sendCode0, @sendCode1 and so on. Two codes
            // give "@sendCode0,@sendCode1," before the trailing comma is trimmed.
            foreach (object arrItem in arrSendCode)
            {
                string parameterName = "@sendCode" + parameters.Count;
                sendCodeArrStr += parameterName + ",";
                parameters.Add(new SqlParameter(parameterName, Convert.ToString(arrItem)));
            }
            // An empty list returns null rather than an empty DataSet, so callers must test for
            // null.
            if (sendCodeArrStr.Length == 0)
            {
                return null;
            }
            sendCodeArrStr = sendCodeArrStr.TrimEnd(new char[] { ',' });

            // Lines are joined to Storage on both warehouse and product, and quantities are summed
            // per product, name, size and QualityPos. The summed column has no alias.
            queryText = @"select d.ProductCode,d.ProductName,d.Size,sum(Amount),QualityPos from SendDetail d,SendForm f,Storage s where 
 f.SendCode=d.SendCode and s.HouseCode=f.HouseCode and d.ProductCode=s.ProductCode and f.SendCode in ("
                        + sendCodeArrStr +
@")group by d.ProductCode,d.ProductName,d.Size,QualityPos";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText, parameters.ToArray());
        }


    }
}
