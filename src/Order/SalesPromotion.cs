/*
 * Asks the database, one stored procedure each, whether dated promotions have ended, which product
 * codes belong to them and whether an order or item qualifies. The IsOver-style checks pass a time
 * as the first cached parameter and read a bit back from the second after execution. The code-list
 * methods turn scalar or table results into strings, arrays or DataTables. Some methods run on
 * CurrentConnection while still discovering parameters through connString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;
namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 促销条件数据访问类。
    /// </summary>
    public class SalesPromotion : DalBase
    {
        #region
        /// <summary>
        /// 是否过了4.8活动
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool IsHDOver(DateTime time)
        {
            // Passes the time in the first parameter and returns the second after execution; a
            // DBNull there makes the bool cast throw InvalidCastException. The five checks below
            // repeat this layout against their own procedures.
            sqlcmd = "IsOver_HD";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
            return (bool)sp[1].Value;
        }
        /// <summary>
        /// 是否过了POLO衣促销
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool IsPoloOver(DateTime time)
        {
            sqlcmd = "IsOver_Polo";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
            return (bool)sp[1].Value;
        }
        /// <summary>
        /// 是否过了0806活动
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is0806Over(DateTime time)
        {
            sqlcmd = "IsOver_0806";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
            return (bool)sp[1].Value;
        }/// <summary>
        /// 是否过了0808活动
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is0808Over(DateTime time)
        {
            sqlcmd = "IsOver_0808";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
            return (bool)sp[1].Value;
        }
        /// <summary>
        /// 是否过了199加1活动
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is199Add1Over(DateTime time)
        {
            sqlcmd = "IsOver_199Add1";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
            return (bool)sp[1].Value;
        }
        /// <summary>
        /// 是否过了0825优惠活动
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool Is0825Over(DateTime time)
        {
            sqlcmd = "IsOver_0825";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
            return (bool)sp[1].Value;
        }
        /// <summary>
        /// 获取衣服1产品列表
        /// </summary>
        /// <returns></returns>
        public string GetCodes1_0825()
        {
            sqlcmd = "GetCodes1_0825";
            // ExecuteScalar returns null when the procedure yields no rows, which becomes an empty
            // string; a DBNull value also prints as empty.
            object code = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, sqlcmd);
            return code == null ? string.Empty : code.ToString();
        }
        /// <summary>
        /// 获取衣服2产品列表
        /// </summary>
        /// <returns></returns>
        public string GetCodes2_0825()
        {
            sqlcmd = "GetCodes2_0825";
            object code = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, sqlcmd);
            return code == null ? string.Empty : code.ToString();
        }
        public string[] GetTenpayProducts()
        {
            sqlcmd = "[GetCodes_TenPay]";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, sqlcmd);
            // Returns null rather than an empty array when there is no value or it is empty.
            if (obj == null || obj == DBNull.Value ) return null;
            string productid = obj.ToString();
            if (String.IsNullOrEmpty(productid)) return null;
            // Splits on commas without trimming, so a value a, b gives a and a leading-space b.
            string[] products=productid.Split(',');
            return products;
        }

        public DataTable GetChoice()
        {
            // Returns the first table of w_Select_Largess, which takes no parameters.
            sqlcmd = "w_Select_Largess";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlcmd).Tables[0];
        }
        /// <summary>
        /// 获取计量598景点情况所需的商品
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public DataTable GetCodes_0408(DateTime time)
        {
            sqlcmd = "GetCodes_0408";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;

            // Parameters are discovered through connString but the call runs on CurrentConnection,
            // so the procedure must have the same signature on both; GetCodes_0506 below does the
            // same.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sqlcmd, sp).Tables[0];
        }

        /// <summary>
        /// 获取0506计量数据
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public DataTable GetCodes_0506(DateTime time)
        {
            sqlcmd = "GetCodes_0506";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = time;

            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sqlcmd, sp).Tables[0];
        }

        /// <summary>
        /// 判断指定衣服是否属于某类别
        /// </summary>
        /// <param name="clothesCode">衣服编码</param>
        /// <param name="categoryId">类别编号</param>
        /// <returns>true(在此类别中),false</returns>
        public bool IsClothesInWebCategory(string clothesCode, int categoryId)
        {

            sqlcmd = "SP_ClothesCodeIsInCate";
            // The true argument asks the cache to include the return value parameter, which takes
            // index 0 and shifts the inputs to 1 and 2. Any return value above 0 counts as being
            // in the category.
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd, true);
            sp[1].Value = clothesCode;
            sp[2].Value = categoryId;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
            return Convert.ToInt32(sp[0].Value) > 0;

        }

        /// <summary>
        /// 满足 订单667的促销
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="price"></param>
        /// <returns></returns>
        public SqlDataReader Promotion0621(long formCode, decimal price)
        {
            sqlcmd = "ProcPromotion_0621";
            // Parameters are built by name here, so their types come from the values: long maps to
            // BigInt and decimal to Decimal.
            SqlParameter[] sp = new SqlParameter[] {
                new SqlParameter("@formcode", formCode),
                new SqlParameter("@Price",price )
            };
            // The reader keeps its connection open until the caller closes it.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, sqlcmd, sp);
        }

        public DataSet GetCodes_0727(DateTime time)
        {
            sqlcmd = "GetCodes_0727";
            SqlParameter[] sp = new SqlParameter[] {
                new SqlParameter("@time", time)
            };
            // Returns the whole DataSet, not just its first table, and runs on CurrentConnection
            // like the other code lookups.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sqlcmd, sp);
        }
        #endregion
    }
}
