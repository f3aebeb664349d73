/*
 * Adds and reads return-order detail lines through stored procedures, each call discovering the
 * procedure's parameter set and filling it by position. Add writes one line with product, suit,
 * amount, price, discount, size and reason. The list methods fetch lines by returns code or notice
 * code. GetReturnSumPoints returns the first table of a return's point totals, and
 * GetSumByCondition passes a condition string and a house code to a summing procedure.
 */
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class ReturnsDetail : DalBase
    {
        #region Add
        /// <summary>
        /// Values are assigned by index, so this argument order must stay aligned with
        /// ProcReturnsDetailInsertEx, where discount sits in slot 7 between price and size.
        /// </summary>
        public void Add(string pReturnsCode, string pProductCode, string pSuitCode,int pSuitRowNo, string pProductName,
            int pAmount, decimal pSellPrice, decimal discount, string pSize,string pReasonID, string pRemark)
        {
            SPNAME = "ProcReturnsDetailInsertEx";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameter[0].Value = pReturnsCode;
            parameter[1].Value = pProductCode;
            parameter[2].Value = pSuitCode;
            parameter[3].Value = pSuitRowNo;
            parameter[4].Value = pProductName;
            parameter[5].Value = pAmount;
            parameter[6].Value = pSellPrice;
            parameter[7].Value = discount;
            parameter[8].Value = pSize;
            parameter[9].Value = pReasonID;
            parameter[10].Value = pRemark;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion

        #region ListByReturnsCode
        public DataSet ListByReturnsCode(string pReturnsCode)
        {
            SPNAME = "ProcReturnsDetailSelectByReturnsCode";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameter[0].Value = pReturnsCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion

        #region 入库单ListByReturnsCodeWithPos
        public DataSet ListByReturnsCodeWithPos(string pReturnsCode)
        {
            // Takes the same single returns-code input as ListByReturnsCode but runs a separate
            // procedure, so any extra columns are decided in the database.
            SPNAME = "ProcReturnsDetailSelectByReturnsCodeWithPos";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameter[0].Value = pReturnsCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion

        /// <summary>
        /// 自提退单赠送积分
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public DataTable GetReturnSumPoints(string returnsCode)
        {
            SPNAME = "ProcReturnsSumPoints";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameter[0].Value = returnsCode;
            // Only the first result table is handed back, not the whole DataSet as the list
            // methods do.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SPNAME, parameter).Tables[0];
        }

        #region List By Notice Code
        public DataSet ListByNoticeCode(string pNoticeCode)
        {
            // The bracketed name is used both for parameter discovery and for execution, so the
            // two calls refer to the same procedure.
            SPNAME = "[ProcReturnsDetailSelectByNoticeCode]";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameter[0].Value = pNoticeCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion



        public DataSet GetSumByCondition(string condition, string houseCode)
        {
            SPNAME = "ProcReturnsDetailSumByCondition";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            // The condition text goes first and the house code second; how the condition is
            // applied is up to the procedure.
            parameter[0].Value = condition;
            parameter[1].Value = houseCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SPNAME, parameter);
        }
    }
}
