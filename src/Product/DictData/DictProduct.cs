/*
 * Maintains product-category dictionary rows and lists categories, major categories and purchase
 * product types, all on connString. Add and Edit fill a two-parameter stored procedure by position
 * and differ only in the procedure they call. ListAll calls a procedure without parameters, while
 * ListMajor and ListProductType run fixed inline SQL that takes no input.
 */
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Product.DictData
{
    public class DictProduct : DalBase
    {
        public void Add(string pProductCode, string pProductName)
        {
            commandText = "ProcDictProductInsert";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pProductCode;
            parms[1].Value = pProductName;
            // Position 0 is the code and position 1 the name, matching the procedure's declared
            // order; Edit relies on the same layout.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }

        /// <summary>
        /// 编辑一个商品类别
        /// </summary>
        /// <param name="pProductCode">商品类别Code</param>
        /// <param name="pProductName">商品类别Name</param>
        public void Edit(string pProductCode, string pProductName)
        {
            commandText = "ProcDictProductUpdate";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pProductCode;
            parms[1].Value = pProductName;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }

        /// <summary>
        /// 列出所有商品类别
        /// </summary>
        /// <returns>所有商品类别列表</returns>
        public DataSet ListAll()
        {
            commandText = "ProcDictProductSelectAll";
            // No parameters are passed, so no parameter-cache lookup is needed.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText);
        }

        /// <summary>
        /// 列出所有大类
        /// </summary>
        /// <returns>所有大类别列表</returns>
        public DataSet ListMajor()
        {
            // Rows whose RootCode equals the text '0' are excluded; all others are returned.
            this.commandText = "SELECT RootCode,RootName FROM DictProduct where RootCode<>'0'";
            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.commandText);
        }

        /// <summary>
        /// 列出所有商品类型
        /// </summary>
        public DataSet ListProductType()
        {
            // The WHERE 1 = 1 clause filters nothing, so every row of PurchaseProductType is
            // returned.
            this.commandText = "Select PurchaseProductTypeCode, PurchaseProductTypeName FROM PurchaseProductType WHERE 1 = 1";
            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.commandText);
        }
    }
}
