/*
 * Maintains the link between suppliers and products (供应商产品对照关系) in SupplierProduct through stored
 * procedures, plus one inline aggregate query. Each method puts a procedure name or SQL text into
 * the inherited sql field, sets the parameters by index from SqlHelperParameterCache, and runs it
 * against connString. Add rounds the price and turns a primary-key error into a readable message.
 * GetLatelyUnitPrice reads an output parameter, and GetMaxTaxRate returns 0 when a supplier has no
 * products.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 供应商cloth类
    /// </summary>
    public class SupplierProduct : DalBase
    {
        /// <summary>
        /// 增加供应商产品对照关系
        /// </summary>
        /// <param name="pSupplierID">供应商编号</param>
        /// <param name="pProductCode">产品编号</param>
        /// <param name="pUnitPrice">单位进价</param>
        /// <param name="pTaxRate">税率</param>
        public void Add(int pSupplierID, string pProductCode, decimal pUnitPrice, int pTaxRate)
        {
            sql = "ProcSupplierProductInsert";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSupplierID;
            parameters[1].Value = pProductCode;
            // Rounds the price to two decimals with midpoint values away from zero. For example,
            // 3.125 becomes 3.13 instead of the 3.12 that default banker's rounding gives, and
            // -3.125 becomes -3.13.
            parameters[2].Value = Math.Round(pUnitPrice, 2, MidpointRounding.AwayFromZero); ;
            parameters[3].Value = pTaxRate; ;
            try
            {
                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
            }
            catch (Exception ex)
            {
                // A database error whose message mentions PRIMARY KEY means this supplier and
                // product already have a link, so it is replaced by a readable duplicate message.
                // Any other error is rethrown unchanged.
                if (ex.Message.Contains("PRIMARY KEY"))
                    throw new Exception("此供应商和此产品已建立过对应关系，请不要重复提交！");
                throw;
            }
        }

        /// <summary>
        /// 删除供应商和产品关系
        /// </summary>
        /// <param name="pSupplierID">供应商编号</param>
        /// <param name="pProductCode">产品编号</param>
        public bool Delete(int pSupplierID, string pProductCode)
        {
            sql = "ProcSupplierProductDelete";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSupplierID;
            parameters[1].Value = pProductCode;
            // Returns true only when the reported affected-row count is above zero, so a supplier
            // and product pair with no link gives false instead of an exception.
            int result = SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
            return result > 0;
        }

        /// <summary>
        /// 修改供应商和产品对应关系
        /// </summary>
        /// <param name="pSupplierID">供应商编码</param>
        /// <param name="pProductCode">产品编码</param>
        /// <param name="pUnitPrice">进价</param>
        /// <param name="pTaxRate">税率</param>
        public void Edit(int pSupplierID, string pProductCode, decimal pUnitPrice, int pTaxRate)
        {
            sql = "ProcSupplierProductUpdate";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSupplierID;
            parameters[1].Value = pProductCode;
            // Unlike Add, the price is passed as given, without rounding.
            parameters[2].Value = pUnitPrice;
            parameters[3].Value = pTaxRate;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 根据产品编号找出有关联的供应商
        /// </summary>
        /// <param name="pProductCode">产品编码</param>
        /// <returns>供应商集合</returns>
        public DataSet ListSuppliersByProductCode(string pProductCode)
        {
            sql = "ProcSupplierSelectByProductCode";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pProductCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 询价添加产品
        /// </summary>
        /// <param name="pSupplierID">供应商编号</param>
        public DataSet ListPurchaseProducts(int pSupplierID)
        {
            sql = "ProcView_SupplierClothesSelect";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSupplierID;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 根据供应商编号与仓库编码取回产品记录集
        /// </summary>
        /// <param name="houseCode">仓库编号</param>
        /// <param name="supplierID">供应商编号</param>
        public DataSet GetStorageBySupplier(string houseCode, int supplierID)
        {
            sql = "ProcView_SupplierClothesStorageSelect";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            // The supplier ID goes first and the warehouse code second, which follows the
            // procedure's parameter order rather than the method's argument order.
            parameters[0].Value = supplierID;
            parameters[1].Value = houseCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 根据产品编号取最后的最进进价
        /// </summary>
        /// <param name="productCode">产品编号</param>
        public decimal GetLatelyUnitPrice(string productCode)
        {
            sql = "ProcSupplierProductGetUnitPrice";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = productCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
            // The price comes from the procedure's second parameter, an output slot that is read
            // after execution.
            return Convert.ToDecimal((parameters[1].Value));
        }

        /// <summary>
        /// 根据供应商编号取出供应的产品
        /// </summary>
        /// <param name="supplierID">供应商编号</param>
        public DataSet GetProductBySupplier(int supplierID)
        {
            sql = "ProcSupplierProductGetProduct";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = supplierID;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// The {0} slot takes an int, so the formatted text holds only its digits. For example,
        /// supplier 42 gives SupplierId=42.
        /// </summary>
        private const string GetMaxTaxRateSql = "select max(TaxRate) from SupplierProduct where SupplierId={0}";
        /// <summary>
        /// 获取供应商产品属性收税最大的值
        /// </summary>
        /// <param name="supplierId">供应商编号</param>
        /// <returns>收税最大的产品类型</returns>
        public int GetMaxTaxRate(int supplierId)
        {
            sql = string.Format(GetMaxTaxRateSql, supplierId);
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);
            // MAX over no rows yields SQL NULL, which arrives as DBNull.Value, so a supplier with
            // no products gives 0. Otherwise, rates of 6 and 13 give 13.
            if (result == null || result == DBNull.Value) return 0;
            return Convert.ToInt32(result);
        }
    }
}
