/*
 * Wraps product, SKU and purchase-arrival queries, each a single stored procedure call through
 * SqlHelper. Each method writes the procedure name into the inherited cmdText field. Methods with
 * arguments then fetch that procedure's parameter set from SqlHelperParameterCache, fill it by
 * position and execute it. Results mostly go back unchanged, as a DataSet or its first table. Two
 * statistics methods choose one of three procedures from a type code, and one method reduces its
 * result to a single string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Product;
using Selnotec.ERP.Common.Data;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
	/// ProductUnitData 的摘要说明。
	/// </summary>
	public class ProductUnitData : DalBase
    {
        /// <summary>
        /// 通过系列简码查询该系列下的产品信息
        /// </summary>
        /// <param name="serialId"></param>
        /// <returns></returns>
        public DataSet GetProductsBySerialId(int serialId)
        {
             // cmdText is a shared instance field, so it is set immediately before the calls that
             // read it; the next call on the same object overwrites it.
             this.cmdText = "ProcProductsSelectBySerialId";

            // Parameters are matched by position, not by name, so parms[0] must be the procedure's
            // first declared parameter; reordering the procedure's parameters would silently shift
            // the values.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            parms[0].Value = serialId;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
        }

        /// <summary>
        /// 通过产品编号查询Sku信息
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public DataSet GetSkuByProductId(string productId)
        {
            this.cmdText = "ProcSkuSelectByProductId";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // productId is passed as a string and goes into the first parameter slot.
            parms[0].Value = productId;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
        }

        //<summary>
        //根据系列简称获取产品信息
        //</summary>
        //<param name="condition">系列简称</param>
        //<returns></returns>
        public DataSet GetProductSeriesByCriteria(string condition)
        {
            this.cmdText = "ProcQualityInspectionSelectSeriesByCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // condition is passed unchanged as the only value set on the quality-inspection series
            // procedure.
            parms[0].Value = condition;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
        }

        /// <summary>
        /// 根据条件获取产品系列信息
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="contractId"></param>
        /// <returns></returns>
        public DataTable GetProductSeries(int supplierId, string contractId)
        {
            this.cmdText = "ProcProductSerialSelect";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // supplierId fills slot 0 and contractId fills slot 1, matching the procedure's
            // parameter order.
            parms[0].Value = supplierId;
            parms[1].Value = contractId;
            // Tables[0] is indexed directly, so the procedure must return at least one result set;
            // otherwise an IndexOutOfRangeException is thrown.
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms).Tables[0];
        }

        /// <summary>
        /// 获取未到货的采购合同信息
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet GetPurchaseContractArrivalNumber()
        {
            this.cmdText = "ProcPurchaseContractArrivalNumberSelect";
            // This ExecuteDataset overload sends no parameters, so no parameter set is fetched
            // from the cache.
            DataSet ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText);
            return ds;
        }

        /// <summary>
        /// 获取采购统计数据
        /// </summary>
        /// <param name="sqlCondition"></param>
        /// <param name="statisticsType">统计方式，1按明细类型，2按类型，0按类型+颜色</param>
        /// <returns></returns>
        public DataSet GetPurchaseArrivalStatics(string sqlCondition, int statisticsType)
        {
            // This empty DataSet is replaced in every branch, so the caller always receives what
            // ExecuteDataset returned.
            DataSet ds = new DataSet();
            // For example, statisticsType 1 runs the BySerial procedure and 2 runs the ByColor
            // procedure; any other value, such as 0 or 7, falls through to the plain procedure.
            if (1 == statisticsType)
            {
                this.cmdText = "ProcPurchaseArrivalStatisticSelectBySerial";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
                parms[0].Value = sqlCondition;
                ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
            }
            else if (2 == statisticsType)
            {
                this.cmdText = "ProcPurchaseArrivalStatisticSelectByColor";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
                parms[0].Value = sqlCondition;
                ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
            }
            else
            {
                // The default branch handles every code other than 1 and 2; it passes the same
                // single condition string as the other branches.
                this.cmdText = "ProcPurchaseArrivalStatisticSelect";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
                parms[0].Value = sqlCondition;
                ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
            }
            return ds;
        }

        /// <summary>
        /// 查询采购明细到货率统计
        /// </summary>
        public DataTable GetPurchaseArrivalRateStatics(DateTime dtContractArriveTimeFrom, DateTime dtContractArriveTimeTo, int supplierId, string employeeNo, string sqlConditon)
        {
            this.cmdText = "ProcPurchaseArrivalRateStatisticByCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // The five slots are, in order: the from date, the to date, supplierId, employeeNo and
            // the condition string.
            parms[0].Value = dtContractArriveTimeFrom;
            parms[1].Value = dtContractArriveTimeTo;
            parms[2].Value = supplierId;
            parms[3].Value = employeeNo;
            parms[4].Value = sqlConditon;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms).Tables[0];
        }

        /// <summary>
        /// 查询采购入库数量和采购合同到货时间内到货数量
        /// </summary>
        /// <returns></returns>
        public DataTable GetPurchaseArrivalNumbers(DateTime dtContractArriveTimeFrom, DateTime dtContractArriveTimeTo,string employeeNo, string sqlConditonPurchaseArriveNum, string sqlConditonContractArriveNum)
        {
            this.cmdText = "ProcPurchaseArrivalRateStatisticArriveNumbers";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // employeeNo takes slot 2 here, and this method has no supplierId. The two condition
            // strings follow in slots 3 and 4.
            parms[0].Value = dtContractArriveTimeFrom;
            parms[1].Value = dtContractArriveTimeTo;
            parms[2].Value = employeeNo;
            parms[3].Value = sqlConditonPurchaseArriveNum;
            parms[4].Value = sqlConditonContractArriveNum;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms).Tables[0];
        }

        /// <summary>
        /// 查询合同签订最早到货量
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="contractCode"></param>
        /// <param name="skuId"></param>
        /// <param name="arriveTime"></param>
        /// <returns></returns>
        public string GetContractArriveNumberMinimum(int supplierId, string contractCode, string skuId, string arriveTime, int productSerialcode, string productCode, int statisticType)
        {
            this.cmdText = "ProcContractArriveNumberFirstSelect";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // The seven arguments fill slots 0 through 6 in declaration order, with statisticType
            // last.
            parms[0].Value = supplierId;
            parms[1].Value = contractCode;
            parms[2].Value = skuId;
            parms[3].Value = arriveTime;
            parms[4].Value = productSerialcode;
            parms[5].Value = productCode;
            parms[6].Value = statisticType;
            DataTable dt = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms).Tables[0];
            // An empty string is the result when the first table has no rows.
            string contractArriveNumberMinimum = "";
            if (dt.Rows.Count > 0)
            {
                // Only the first row's value in this named column is used, and any further rows
                // are ignored. A database null in that cell also becomes an empty string through
                // ToString.
                contractArriveNumberMinimum = dt.Rows[0]["合同签订最早到货数量"].ToString();
            }
            return contractArriveNumberMinimum;
        }

        /// <summary>
        /// 查询采购明细到货率统计新方法
        /// </summary>
        public DataTable GetPurchaseArrivalRateStatistics(bool contractArriveTimeCheck, DateTime dtContractArriveTimeFrom, DateTime dtContractArriveTimeTo, int supplierId, string employeeNo, string sqlConditon, string sqlConditonOne, string sqlConditonTwo)
        {
            this.cmdText = "ProcPurchaseArrivalRateStatisticsByCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // contractArriveTimeCheck is the first C# argument but goes into slot 7. The dates,
            // supplierId, employeeNo and the three condition strings fill slots 0 to 6.
            parms[0].Value = dtContractArriveTimeFrom;
            parms[1].Value = dtContractArriveTimeTo;
            parms[2].Value = supplierId;
            parms[3].Value = employeeNo;
            parms[4].Value = sqlConditon;
            parms[5].Value = sqlConditonOne;
            parms[6].Value = sqlConditonTwo;
            parms[7].Value = contractArriveTimeCheck;

            DataSet resultDataSet = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);

            // Unlike the other table-returning methods, this one returns null when no result set
            // comes back instead of throwing, so callers need to check for null.
            if (resultDataSet.Tables.Count > 0)
            {
                return resultDataSet.Tables[0];
            }
            else
                return null;
        }

        /// <summary>
        /// 获取采购统计数据新方法（修改入库数的查询SQL）
        /// </summary>
        /// <param name="sqlCondition"></param>
        /// <param name="statisticsType">统计方式，1按明细类型，2按类型，0按类型+颜色</param>
        /// <returns></returns>
        public DataSet GetPurchaseArrivalStaticsEx(string sqlCondition, int statisticsType)
        {
            DataSet ds = new DataSet();
            // The code mapping is the same as in GetPurchaseArrivalStatics: 1 runs the BySerialEx
            // procedure, 2 runs ByColorEx, and every other value runs the plain Ex procedure.
            if (1 == statisticsType)
            {
                this.cmdText = "ProcPurchaseArrivalStatisticSelectBySerialEx";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
                parms[0].Value = sqlCondition;
                ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
            }
            else if (2 == statisticsType)
            {
                this.cmdText = "ProcPurchaseArrivalStatisticSelectByColorEx";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
                parms[0].Value = sqlCondition;
                ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
            }
            else
            {
                this.cmdText = "ProcPurchaseArrivalStatisticSelectEx";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
                parms[0].Value = sqlCondition;
                ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
            }
            // The full DataSet is returned, so every result set the chosen procedure produces
            // reaches the caller.
            return ds;
        }

        /// <summary>
        /// 查询采购延期到货统计
        /// </summary>
        public DataSet PurchaseDelayedStatistics(string contractCode)
        {
            this.cmdText = "ProcPurchaseArrivalStatistics";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            // contractCode is the only value set and fills the first slot of the arrival
            // statistics procedure.
            parms[0].Value = contractCode;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parms);
        }
    }
}
