/*
 * Reads product lines and the categories attached to each one, using fixed SQL text run through
 * SqlHelper. GetCategories returns every line, and GetCategory appends a LineID filter to the
 * category join.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.DAL.Product.DictData
{
    /// <summary>
    /// 商品线数据访问类。
    /// </summary>
    public class Category:DalBase
    {
        #region 成员
        #region 常量
        private const string SQL_SELECT_CATEGORIES = "select LineID ,LineName  from ProductLine";
        /// <summary>
        /// Joins a line's item codes to dictcategory. A one-character code matches every category
        /// under that root, while a longer code matches the category whose root is its first
        /// character and whose code is its second, so A covers all of root A and AB only category B
        /// of it. Each row pairs the root,category code with RootName-CategoryName.
        /// </summary>
        private const string SQL_SELECT_SECONDNODS = "select (T3.RootCode+','+T3.CategoryCode) as CategoryCode,T4.RootName+'-'+T3.CategoryName as CategoryName \r\n " +
            " from ProductLine  T1 left join  ProductLineItem T2 on T2.LineID =T1.LineID  " +
            "join dictcategory  T3 on (len(T2.CategoryCode)=1 and T3.RootCode=T2.CategoryCode) or (substring(T2.CategoryCode,1,1)=T3.RootCode and substring(T2.CategoryCode,2,1)=T3.CategoryCode) " +
            "left join  DictProduct T4 on T3.RootCode=T4.RootCode";
        #endregion
        #endregion
        #region SQL
        /// <summary>
        /// 获取所有的产品线类型和描述
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet GetCategories()
        {
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SQL_SELECT_CATEGORIES);
        }

        /// <summary>
        /// 根据lineCode获取对应的 所有大类加二级类别
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet GetCategory(string categoryCode)
        {
            string temptSQL = SQL_SELECT_SECONDNODS + " where T1.LineID=@LineID";
            // The categoryCode argument is bound as @LineID, and null is sent as an empty string.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, temptSQL, new SqlParameter("@LineID", categoryCode ?? string.Empty));
        }
        #endregion
    }
}
