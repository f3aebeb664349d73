/*
 * Wraps the suit stored procedures in typed methods. Each method stores a procedure name in the
 * inherited field d, gets that procedure's parameter array from SqlHelperParameterCache using
 * connString, fills the inputs by position, runs the procedure through SqlHelper, and then reads
 * any output parameters. The parameter indexes must therefore match the order in which each
 * procedure declares its parameters.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// The class declares no fields of its own. The inherited d is overwritten by each method
    /// before it is used.
    /// </summary>
    public class Suit : DalBase
    {
        /// <summary>
        /// 添加套系
        /// </summary>
        /// <param name="pSuitCode"></param>
        /// <param name="pSuitName"></param>
        /// <param name="pVPrice"></param>
        /// <param name="pPrice"></param>
        /// <param name="pBrand"></param>
        /// <returns></returns>
        public bool Add(string pSuitCode, string pSuitName, decimal pVPrice, decimal pPrice, int pBrand)
        {
            d = "ProcSuitInsert";
            // The array is built from the procedure's definition on the server. Slots 0 to 4 are
            // the inputs here and slot 5 is read back as the result, so reordering the procedure's
            // parameters shifts every assignment below.
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pSuitCode;
            p[1].Value = pSuitName;
            p[2].Value = pVPrice;
            p[3].Value = pPrice;
            p[4].Value = pBrand;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            // Output parameter values are only filled after ExecuteNonQuery returns, so this read
            // must come after the call. A DBNull output makes Convert.ToBoolean throw.
            return Convert.ToBoolean(p[5].Value);
        }

        /// <summary>
        /// 编辑套系
        /// </summary>
        /// <param name="pSuitCode"></param>
        /// <param name="pSuitName"></param>
        /// <param name="pVPrice"></param>
        /// <param name="pPrice"></param>
        /// <param name="pBrand"></param>
        public void Edit(string pSuitCode, string pSuitName, decimal pVPrice, decimal pPrice, int pBrand)
        {
            // Uses the same input layout as Add, but no output is read, so the caller gets no
            // signal about whether a row matched pSuitCode.
            d = "ProcSuitUpdate";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pSuitCode;
            p[1].Value = pSuitName;
            p[2].Value = pVPrice;
            p[3].Value = pPrice;
            p[4].Value = pBrand;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
        }

        /// <summary>
        /// 上、下架套系
        /// </summary>
        /// <param name="pSuitCode"></param>
        /// <param name="pIsShow"></param>
        public void UpdateShow(string pSuitCode, bool pIsShow)
        {
            // pIsShow is passed straight through as the shelf state for the suit.
            d = "ProcSuitUpdateShow";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pSuitCode;
            p[1].Value = pIsShow;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
        }

        /// <summary>
        /// 分页列表所有套系
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataSet PagingAll(int pageSize, int pageNo, out int records, out int pages)
        {
            d = "ProcSuitPaging";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pageSize;
            p[1].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, p);
            // The procedure computes the record and page totals and returns them as output
            // parameters 2 and 3. They can only be read after ExecuteDataset has finished.
            records = Convert.ToInt32(p[2].Value);
            pages = Convert.ToInt32(p[3].Value);
            return ds;
        }

        /// <summary>
        /// 查看套系
        /// </summary>
        /// <param name="pSuitCode"></param>
        /// <returns></returns>
        public SqlDataReader View(string pSuitCode)
        {
            d = "ProcSuitView";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pSuitCode;
            // The returned reader keeps its connection open while it is read. The caller must
            // close or dispose it to release that connection.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, d, p);
        }


        public DataSet ListAll()
        {
            d = "ProcSuitList";
            // The list procedure takes no parameters, so this call skips the parameter cache.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d);
        }

        /// <summary>
        /// 套系库存
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="suitCode"></param>
        /// <param name="num"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool SuitIsOOS(string houseCode, string suitCode, int num, out string str)
        {
            d = "ProcSuitIsOOS";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = houseCode;
            p[1].Value = suitCode;
            p[2].Value = num;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            // Slot 4 carries a message text and slot 3 the boolean stock result. Both are read
            // only after the procedure has run with houseCode, suitCode and num.
            str = p[4].Value.ToString();
            return Convert.ToBoolean(p[3].Value);
        }
    }
}
