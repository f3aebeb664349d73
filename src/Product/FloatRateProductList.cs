/*
 * Runs a stored procedure with a bill code, a product code and a low and high cost-rate bound, and
 * returns the product codes it yields with duplicates removed, in the order each code first
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product
{
    public class FloatRateProductList : DalBase
    {
        /// <summary>
        /// 取指定成本使用范围内的商品信息
        /// </summary>
        public List<string> GetProductIdListByCostRateRange(string BillCode, string ProductCode, decimal LowRate, decimal HightRate)
        {
            string procName = "ProcFlotPointProductListStatX";

            // The cached parameter set is filled by position, so the order BillCode, ProductCode,
            // LowRate, HightRate must match the order in which the procedure declares its
            // parameters.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            parms[0].Value = BillCode;
            parms[1].Value = ProductCode;
            parms[2].Value = LowRate;
            parms[3].Value = HightRate;

            List<string> productIdList = new List<string>();
            using (SqlDataReader rdr = SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure,
               procName, parms))
            {
                while (rdr.Read())
                {
                    // List.Contains scans the list, so rows "A", "B", "A" give ["A", "B"]; the
                    // first occurrence keeps its place.
                    if (productIdList.Contains(rdr["productcode"].ToString()))
                    {
                        continue;
                    }
                    productIdList.Add(rdr["productcode"].ToString());
                }
            }
            return productIdList;
        }
    }
}
