/*
 * Reads and changes per-warehouse product stock rows: good and broken positions, lower limits and
 * sellable counts. It also builds paged and filtered stock listings, stock reports and packing-box
 * usage statistics. Most methods get a stored procedure's parameter array from
 * SqlHelperParameterCache, fill the inputs by position, run the procedure through SqlHelper, and
 * then read output parameters by position. The paged stock queries first build a WHERE fragment
 * with one of the GetConditionOfStockQuery overloads plus BuildSqlOfStockQueryOption, and pass
 * that text to a procedure. The report and box methods write SQL text directly and quote every
 * embedded string through EscapeSql. Every method stores its command in the inherited sql field
 * before running it, so an instance keeps the last command text between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.Stock
{
    /// <summary>
    /// Declares no fields of its own; the sql field and the connection members connString,
    /// readOnlyConnString and CurrentConnection used below all come from DalBase.
    /// </summary>
    public class Storage : DalBase
    {
        #region 创建储位

        /// <summary>
        /// Creates a good-stock position for a product in a warehouse and returns the procedure's
        /// fourth parameter, an output, as an int. The indices follow the procedure's declared
        /// parameter order, so reordering that procedure's parameters shifts every assignment here
        /// without any compile error.
        /// </summary>
        public int CreateQualityPos(string productCode, string houseCode, string pos)
        {

            sql = "ProcStoragePosInsert";
            // The cache is keyed by connection string and procedure name: the first call asks the
            // server for the parameter list and later calls reuse it.
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = productCode;
            sprs[1].Value = houseCode;
            sprs[2].Value = pos;

            // Output parameters are filled only once the command has run, so reading sprs[3] must
            // stay after this call.
            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            // Convert.ToInt32 turns a null value into 0 but throws if the procedure leaves the
            // output as DBNull.
            return Convert.ToInt32(sprs[3].Value);
        }

        #endregion

        #region 清除储位

        /// <summary>
        /// Clears a position through ProcStoragePosClear with the position code as the only input.
        /// Nothing is returned, so a failure reaches the caller only as a thrown SqlException.
        /// </summary>
        public void ClearQualityPos(string pos)
        {

            sql = "ProcStoragePosClear";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pos;

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }

        #endregion

        #region 更新储位信息
        /// <summary>
        /// The arguments go warehouse first, then product, which is the reverse of
        /// CreateQualityPos. The fourth parameter is returned as a bool: Convert.ToBoolean maps a
        /// bit or a number, so 1 gives true and 0 gives false.
        /// </summary>
        public bool UpdateQualityPos(string pHouseCode, string pProductCode, string pQualityPos)
        {

            sql = "ProcStorageUpdateQualityPos";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;
            sprs[2].Value = pQualityPos;

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            // Reading the output before ExecuteNonQuery would see only its initial value, so this
            // read must stay after the call.
            return Convert.ToBoolean(sprs[3].Value);
        }
        #endregion

        /// <summary>
        /// Sets a product's lower stock limit and box capacity in one warehouse in a single call.
        /// Both integers are passed unchanged, and the fifth parameter, an output, is returned as a
        /// bool.
        /// </summary>
        public bool UpdateQualityLimit(string pHouseCode, string pProductCode, int pLowerLimit,int pBoxCapability)
        {

            sql = "ProcStorageUpdateQualityLimit";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;
            sprs[2].Value = pLowerLimit;
            sprs[3].Value = pBoxCapability;
            

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            // A DBNull output here makes Convert.ToBoolean throw, so the procedure must always set
            // it.
            return Convert.ToBoolean(sprs[4].Value);
        }

        #region 更新残次储位信息
        /// <summary>
        /// Sets the broken-goods position for a product in a warehouse. Unlike UpdateQualityPos, it
        /// reads no output.
        /// </summary>
        public void UpdateBrokenPos(string pHouseCode, string pProductCode, string pBrokenPos)
        {

            sql = "ProcStorageUpdateBrokenPos";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;
            sprs[2].Value = pBrokenPos;
            

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }
        #endregion

        #region 获取商品良品储位
        /// <summary>
        /// Looks up a product's good-stock position. ExecuteScalar returns the first column of the
        /// first row, or null when there is no row. Both that null and a DBNull value end up as an
        /// empty string, because DBNull.ToString() returns an empty string.
        /// </summary>
        public string GetQualityPos(string pHouseCode, string pProductCode)
        {

            sql = "ProcStorageGetQualityPos";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;

            object result = SqlHelper.ExecuteScalar(connString,System.Data.CommandType.StoredProcedure,sql,sprs);

            return (result == null) ? "" : result.ToString();
        }
        #endregion

        #region 获取商品残次品储位
        /// <summary>
        /// Does the same lookup as GetQualityPos against the broken-goods position. A missing row
        /// and an empty position both return an empty string, so callers cannot tell them apart.
        /// </summary>
        public string GetBrokenPos(string pHouseCode, string pProductCode)
        {

            sql = "ProcStorageGetBrokenPos";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;

            object result = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
            return (result == null) ? "" : result.ToString();
        }
        #endregion

        #region 按指定的仓库进行分页

        /// <summary>
        /// Returns one page of a warehouse's stock, along with the total record count and the page
        /// count from the fourth and fifth parameters.
        /// </summary>
        public DataSet PagingByHouseCode(string pHouseCode, int pageSize, int pageNo, out int records, out int pages)
        {


            sql = "ProcStoragePagingByHouseCode";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pageSize;
            sprs[2].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            // ExecuteDataset reads every result set before it returns, which is why the output
            // values are ready to read right after it.
            records = Convert.ToInt32(sprs[3].Value);
            pages = Convert.ToInt32(sprs[4].Value);

            return ds;
        }
        #endregion

        #region 根据指定的查询条件查询储位信息
        /// <summary>
        /// Filters positions by warehouse, position, product and product status. All four values
        /// are passed as given, and any matching or null handling happens in the procedure.
        /// </summary>
        public DataSet SelectQualityPos(string pHouseCode, string pos, string productCode, string productStatus)
        {


            sql = "ProcStorageSelectQualityPos";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pos;
            sprs[2].Value = productCode;
            sprs[3].Value = productStatus;

            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }

        /// <summary>
        /// The parameter set is discovered through connString, but the command runs on
        /// readOnlyConnString. Both databases must therefore declare this procedure with the same
        /// parameters in the same order. iIndex goes first, and the box capacity travels as a
        /// string.
        /// </summary>
        public DataSet SelectQualityLimit(int iIndex, string pHouseCode, string pos, string productCode, string strBoxCapability)
        {


            sql = "ProcStorageSelectQualityLimit";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = iIndex;
            sprs[1].Value = pHouseCode;
            sprs[2].Value = pos;
            sprs[3].Value = productCode;
            sprs[4].Value = strBoxCapability;

            return SqlHelper.ExecuteDataset(readOnlyConnString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }


        #region 加下限分页
        /// <summary>
        /// Pages lower-limit records by a condition string the caller builds and hands straight to
        /// the procedure.
        /// </summary>
        public DataSet QualityLimitPagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            try
            {
                sql = "ProcStorageSelectQualityLimitPagingByCondition";
                SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                sprs[0].Value = condition;
                sprs[1].Value = pageSize;
                sprs[2].Value = pageNo;

                // Runs on connString, the same connection the parameter set was discovered on.
                DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, sprs);

                records = Convert.ToInt32(sprs[3].Value);
                pages = Convert.ToInt32(sprs[4].Value);
                return ds;
            }
            catch (Exception)
            {
                // Any exception, including connection or conversion errors, lands here: the method
                // returns null with both counts set to 0, so callers must null-check the DataSet.
                records = 0;
                pages = 0;
                return null;
            }
        }
        #endregion
        #endregion


        #region 使用游标读取仓库信息
        /// <summary>
        /// Returns an open reader on the procedure's result. With a connection-string overload,
        /// SqlHelper ties the connection to the reader, so the caller must close or dispose the
        /// reader to release the connection.
        /// </summary>
        public SqlDataReader View(string pHouseCode, string pProductCode)
        {

            sql = "ProcStorageView";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;

            return SqlHelper.ExecuteReader(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }
        #endregion


        /// <summary>
        /// Runs ProcStorageListForParticular for one warehouse and product and returns its result
        /// sets.
        /// </summary>
        public DataSet ListForParticular(string houseCode, string productCode)
        {
            sql = "ProcStorageListForParticular";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = houseCode;
            sprs[1].Value = productCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, sprs);
        }



        #region 按条件进行分页
        /// <summary>
        /// Builds the WHERE fragment with the category-list builder, so a null or empty list
        /// narrows the results to CategoryCode '0' rather than all categories. This call sits
        /// outside the try, so an exception while building the condition still reaches the caller.
        /// </summary>
        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, IList<string> productCategories, int filterID, int pageSize, int pageNo, out int records, out int pages)
        {
            string condition = GetConditionOfStockQuery(houseCode, productCode, stockPos, productCategories, filterID);
            try
            {
                sql = "ProcStoragePagingByCondition";
                SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                sprs[0].Value = condition;
                sprs[1].Value = pageSize;
                sprs[2].Value = pageNo;

                DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, sprs);

                // The totals are read only after the dataset is filled. If either is DBNull, the
                // catch below turns the whole call into a null result.
                records = Convert.ToInt32(sprs[3].Value);
                pages = Convert.ToInt32(sprs[4].Value);
                return ds;
            }
            catch (Exception)
            {
                // Failures after the condition is built are reported only as a null DataSet with
                // zero counts.
                records = 0;
                pages = 0;
                return null;
            }
        }


        /// <summary>
        ///  按条件进行分页组装参数
        /// </summary>
        /// <param name="houseCode">"仓库号"</param>
        /// <param name="productCode">"商品号"</param>
        /// <param name="stockPos">"储位"</param>
        /// <param name="productCategories">"分类集合"</param>
        /// <param name="filterID">"过滤参数"</param>
        /// <param name="pageSize">"每页大小"</param>
        /// <param name="pageNo">"当前页"</param>
        /// <param name="records">"总记录数"</param> 
        /// <param name="pages">"总页数"</param>
        /// <returns></returns>
        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, IList<string> productCategories, int filterID, int pageSize, int pageNo, out int records, out int pages, int productCatetory)
        {
            // Uses the builder that takes a numeric category, so productCatetory alone decides the
            // category filter; a value of 0 or less adds no category clause.
            string condition = GetConditionOfStockQuery(houseCode, productCode, stockPos, filterID, productCatetory);
            try
            {
                sql = "ProcStoragePagingByCondition";
                SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                sprs[0].Value = condition;
                sprs[1].Value = pageSize;
                sprs[2].Value = pageNo;

                DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, sprs);

                // Same output positions as the other ProcStoragePagingByCondition call: fourth is
                // the record total, fifth the page count.
                records = Convert.ToInt32(sprs[3].Value);
                pages = Convert.ToInt32(sprs[4].Value);
                return ds;
            }
            catch (Exception)
            {
                records = 0;
                pages = 0;
                return null;
            }
        }
        ///<summary>
        ///  按条件进行分页生成查询
        ///</summary>
        ///<param name="houseCode">仓库编号</param>
        ///<param name="productCode">商品编码</param>
        ///<param name="stockPos">储位信息</param>
        ///<param name="productCategories">商品类别集合</param>
        ///<param name="option">过滤条件参数</param>
        ///<returns>查询条件的Sql语句片段</returns>
        private string GetConditionOfStockQuery(string houseCode, string productCode, string stockPos, IList<string> productCategories, int option)
        {
            //后台管理查询
            StringBuilder strSql = new StringBuilder();

            // The always-true clause lets every later filter begin with and, whichever filters are
            // actually present.
            strSql.Append("where 1=1 ");

            if (!string.IsNullOrEmpty(houseCode))
            {
                // The value is spliced into SQL text, so EscapeSql doubles its quotes first; for
                // example, A'1 becomes HouseCode='A''1'.
                strSql.AppendFormat(" and HouseCode='{0}'", EscapeSql(houseCode));
            }

            if (!string.IsNullOrEmpty(productCode))
            {
                // Product code and position are prefix matches: X12 matches X12, X120, X12B and so
                // on. Only quotes are escaped, so a % or _ typed by the user still acts as a LIKE
                // wildcard.
                strSql.AppendFormat("and ClothesCode like '{0}%'", EscapeSql(productCode));
            }

            if (!string.IsNullOrEmpty(stockPos))
            {
                strSql.AppendFormat(" and QualityPos like '{0}%'", EscapeSql(stockPos));
            }

            // With no categories the clause becomes CategoryCode='0' rather than being left out,
            // so an empty list returns only rows with that code.
            if (productCategories == null || productCategories.Count == 0)
            {
                strSql.Append(" and CategoryCode='0'");
            }
            else
            {
                // ValueArrayToQueryString renders the list, which is placed inside IN ( ... ).
                strSql.AppendFormat(" and CategoryCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(productCategories));
            }

            // Appended last, so the stock-quantity filter combines with every filter above. Trace:
            // house W1, no product, position P, empty categories and option 5 give where 1=1  and
            // HouseCode='W1' and QualityPos like 'P%' and CategoryCode='0' and Broken>0.
            strSql.Append(BuildSqlOfStockQueryOption(option));

            return strSql.ToString();
        }

        #region 根据条件组装语句(系统外部调用)
        ///<summary>
        /// 按条件进行分页生成查询
        ///</summary>
        ///<param name="houseCode">仓库编号</param>
        ///<param name="productCode">商品编码</param>
        ///<param name="stockPos">储位信息</param>
        ///<param name="option">过滤条件参数</param>
        ///<returns>查询条件的Sql语句片段</returns>
        private string GetConditionOfStockQuery(string houseCode, string productCode, string stockPos, int option)
        {
            //第三方数据查询
            StringBuilder strSql = new StringBuilder();

            // Builds the same fragment as the category-list builder but with no category clause at
            // all, so every category is included.
            strSql.Append("where 1=1 ");

            if (!string.IsNullOrEmpty(houseCode))
            {
                strSql.AppendFormat(" and HouseCode='{0}'", EscapeSql(houseCode));
            }

            if (!string.IsNullOrEmpty(productCode))
            {
                strSql.AppendFormat("and ClothesCode like '{0}%'", EscapeSql(productCode));
            }

            if (!string.IsNullOrEmpty(stockPos))
            {
                strSql.AppendFormat(" and QualityPos like '{0}%'", EscapeSql(stockPos));
            }


            // Option 0 or any id outside 1 to 6 adds nothing, leaving only the text filters.
            strSql.Append(BuildSqlOfStockQueryOption(option));

            return strSql.ToString();
        }
        #endregion

        #region 根据条件组装语句(新系统使用)
        ///<summary>
        ///  按条件进行分页生成查询
        ///</summary>
        ///<param name="houseCode">仓库编号</param>
        ///<param name="productCode">商品编码</param>
        ///<param name="stockPos">储位信息</param>
        ///<param name="option">过滤条件参数</param>
        ///<returns>查询条件的Sql语句片段</returns>
        private string GetConditionOfStockQuery(string houseCode, string productCode, string stockPos, int option, int productCatetory)
        {
            //后台管理查询
            StringBuilder strSql = new StringBuilder();

            // Builds the same text filters as the other builders; only the category clause below
            // differs.
            strSql.Append("where 1=1 ");

            if (!string.IsNullOrEmpty(houseCode))
            {
                strSql.AppendFormat(" and HouseCode='{0}'", EscapeSql(houseCode));
            }

            if (!string.IsNullOrEmpty(productCode))
            {
                strSql.AppendFormat("and ClothesCode like '{0}%'", EscapeSql(productCode));
            }

            if (!string.IsNullOrEmpty(stockPos))
            {
                strSql.AppendFormat(" and QualityPos like '{0}%'", EscapeSql(stockPos));
            }

            // Only a positive category id filters. It keeps rows whose CategoryCode is that id
            // itself or any ChildCategoryCode that New_Category_Relation lists for it. The id is
            // an int, so it is written as a number and contains no quotes.
            if (productCatetory > 0)
            {
                strSql.AppendFormat(@" and ( CategoryCode in (select ChildCategoryCode from New_Category_Relation 
                            where categorycode= {0}) or CategoryCode={0})", productCatetory);

            }
            strSql.Append(BuildSqlOfStockQueryOption(option));

            return strSql.ToString();
        }

        /// <summary>
        /// 构建条件语句
        /// </summary>
        /// <param name="optionId">optionId</param>
        /// <returns>生成的string</returns>
        private string BuildSqlOfStockQueryOption(int optionId)
        {
            string result = string.Empty;

            // Maps a filter id to one extra clause. Any other id, such as 0 or 7, leaves result
            // empty, so no quantity filter is added.
            switch (optionId)
            {
                case 1:
                    // Keeps rows holding any good, broken or unrepaired stock.
                    result += " and (Quality>0 or Broken>0 or Unrepaired>0)";
                    break;
                case 2:
                    result += " and ForOrder>0";
                    break;
                case 3:
                    result += " and Quality>0";
                    break;
                case 4:
                    result += " and Unrepaired>0";
                    break;
                case 5:
                    result += " and Broken>0";
                    break;
                case 6:

                    // Keeps rows whose good stock and sellable count differ.
                    result += " and Quality <> ForOrder";
                    break;
            }

            return result;
        }
        #endregion
        #endregion

        #region 按条件进行分页
        /// <summary>
        /// The WMS paging variant has no category filter and uses its own procedure. With no
        /// try/catch, exceptions reach the caller rather than producing a null result.
        /// </summary>
        public DataSet PagingByCondition(string houseCode, string productCode, string stockPos, int filterID, int pageSize, int pageNo, out int records, out int pages)
        {
            string condition = GetConditionOfStockQuery(houseCode, productCode, stockPos, filterID);

            sql = "ProcStoragePagingByCondition4WMS";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = condition;
            sprs[1].Value = pageSize;
            sprs[2].Value = pageNo;

            // The parameters were discovered on connString but the command runs on
            // readOnlyConnString, so both must expose ProcStoragePagingByCondition4WMS with
            // matching parameters.
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, sprs);

            records = Convert.ToInt32(sprs[3].Value);
            pages = Convert.ToInt32(sprs[4].Value);
            return ds;
        }
        #endregion

        #region 按条件进行查询
        /// <summary>
        /// Sends only a condition, with no page size or page number, to ProcStorageByCondition.
        /// </summary>
        public DataSet QueryByCondition(string houseCode, string productCode, string stockPos, int filterIndex, IList<string> productCategories)
        {
            // Uses the category-list builder only when categories are given. Otherwise it uses the
            // builder without categories, which avoids the CategoryCode='0' clause an empty list
            // would add, so no categories means all categories.
            string condition = (productCategories != null && productCategories.Count > 0)
                ? GetConditionOfStockQuery(houseCode, productCode, stockPos, productCategories, filterIndex)
                : GetConditionOfStockQuery(houseCode, productCode, stockPos, filterIndex);

            sql = "ProcStorageByCondition";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = condition;

            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, sprs);

            return ds;
        }
        /// <summary>
        /// Passing null categories routes to the builder without a category clause.
        /// </summary>
        public DataSet QueryByCondition(string houseCode, string productCode, string stockPos, int filterID)
        {
            return QueryByCondition(houseCode, productCode, stockPos, filterID, null);
        }
        #endregion


        #region 列出所有的残次品库存记录
        /// <summary>
        /// Lists the broken-stock records of one warehouse.
        /// </summary>
        public DataSet ListBroken(string houseCode)
        {


            sql = "ProcView_StorageClothesSelectBroken";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = houseCode;

            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }
        #endregion


        #region 查询某个货品是否缺货
        /// <summary>
        /// Asks ProcStorageIsOOS about needNum units of a product in a warehouse. The fourth
        /// parameter becomes the returned bool, and the fifth comes back through forOrder.
        /// </summary>
        public bool IsOOS(string clothesCode, string houseCode, int needNum, out int forOrder)
        {


            sql = "ProcStorageIsOOS";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = clothesCode;
            sprs[1].Value = houseCode;
            sprs[2].Value = needNum;

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            // Both outputs are read after the call. Either one left as DBNull makes Convert throw.
            forOrder = Convert.ToInt32(sprs[4].Value);

            return Convert.ToBoolean(sprs[3].Value);
        }

        #endregion

        /// <summary>
        /// This procedure reports a numeric status in its fifth parameter rather than a bool, and
        /// the sixth parameter comes back through forOrder.
        /// </summary>
        public bool APIIsOOS(int index,string clothesCode, string houseCode, int needNum, out int OOSStatus, out int forOrder)
        {


            sql = "API_StorageIsOOS";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = index;
            sprs[1].Value = clothesCode;
            sprs[2].Value = houseCode;
            sprs[3].Value = needNum;

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            forOrder = Convert.ToInt32(sprs[5].Value);
            OOSStatus = Convert.ToInt32(sprs[4].Value);

            // Returns true only for status 0; every non-zero status gives false. The raw value is
            // still available through OOSStatus.
            if (OOSStatus == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region 列出某仓库（分支机构）下(良品)可售货品
        /// <summary>
        /// Runs ProcStorageListByFiliale with a warehouse and product code and returns its DataSet.
        /// </summary>
        public DataSet ListForFiliale(string pHouseCode, string pProductCode)
        {
            sql = "ProcStorageListByFiliale";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, sprs);
        }
        #endregion

        #region "商品状态为无效品或可售品时"
        /// <summary>
        /// 商品状态为无效品或可售品时:可售数量保持其原来的值不变。
        /// 商品状态为缺货或已售磬时:可售数量为0
        /// </summary>
        /// <param name="pProductCode">商品代码</param>
        /// <returns>ForOrder</returns>
        public string ForOrderStr(string pProductCode)
        {
            // Takes only a product code and no warehouse code.
            sql = "ProcStorageForOrderStr";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pProductCode;

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            // The second parameter is returned as text; a DBNull output becomes an empty string.
            return sprs[1].Value.ToString();
        }

        /// <summary>
        ///  得到Fororder
        /// </summary>
        /// <param name="houseCode">仓库编号</param>
        /// <param name="productCode">商品编码</param>
        /// <returns>Fororder</returns>
        public int GetForOrder(string houseCode, string productCode)
        {
            // A text query rather than a procedure: both values sit inside quoted literals after
            // EscapeSql doubles their quotes.
            sql = "select Fororder from Storage where HouseCode='{0}' and ProductCode='{1}'";
            sql = string.Format(sql, EscapeSql(houseCode), EscapeSql(productCode));

            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);

            // No row gives null and a NULL column gives DBNull; both map to 0. The cast unboxes
            // directly, so the column must be an int, and a bigint or decimal value would throw
            // InvalidCastException.
            return (result == null || result == DBNull.Value) ? 0 : (int)result;
        }

        /// <summary>
        /// 获取良品数量
        /// </summary>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="productCode">商品编码</param>
        /// <returns>良品数量</returns>
        public int GetQuality(string houseCode, string productCode)
        {
            // Same shape as GetForOrder, reading Quality instead of Fororder.
            sql = "select Quality from Storage where HouseCode='{0}' and ProductCode='{1}'";
            sql = string.Format(sql, EscapeSql(houseCode), EscapeSql(productCode));

            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);

            // No row or a NULL value gives 0, as in GetForOrder.
            return (result == null || result == DBNull.Value) ? 0 : (int)result;
        }
        #endregion

        #region 得到在线仓库信息
        /// <summary>
        /// 得到未取消的在线仓库信息
        /// </summary>
        /// <param name="pHouseCode"></param>
        /// <param name="pProductCode"></param>
        /// <param name="forOrder">可售</param>
        /// <param name="broken">残次</param>
        public void GetForOrderAndBroken(string pHouseCode, string pProductCode, out int forOrder, out int broken)
        {
            // Both quantities come back as the third and fourth output parameters; no result set
            // is read.
            sql = "ProcStorageGetForOrderAndBroken";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            forOrder = Convert.ToInt32(sprs[2].Value);
            // A DBNull in either output makes Convert.ToInt32 throw, so the procedure must set
            // both values.
            broken = Convert.ToInt32(sprs[3].Value);
        }

        /// <summary>
        /// 得到良品和残次品数量
        /// </summary>
        /// <param name="pHouseCode"></param>
        /// <param name="pProductCode"></param>
        /// <param name="quality"></param>
        /// <param name="broken"></param>
        public void GetQualityAndBroken(string pHouseCode, string pProductCode, out int quality, out int broken)
        {
            // Same pattern as GetForOrderAndBroken, returning the good and broken quantities from
            // the third and fourth parameters.
            sql = "ProcStorageGetQualityAndBroken";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = pHouseCode;
            sprs[1].Value = pProductCode;

            SqlHelper.ExecuteNonQuery(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            quality = Convert.ToInt32(sprs[2].Value);
            broken = Convert.ToInt32(sprs[3].Value);
        }

        #endregion

        #region 得到商品仓库信息
        public SqlDataReader GetAllStorage(string houseNo, string productCode, string privList)
        {
            // Builds the stock grid for one warehouse in a single batch: a CTE totals seven days
            // of shipments per product and warehouse, then joins onto Storage, Clothes, status and
            // product-serial rows.
            StringBuilder sb = new StringBuilder();
            // Style 23 formats the date as yyyy-mm-dd and drops the time, so the window runs from
            // midnight seven days back up to, but not including, midnight today. Run on day 10, it
            // counts sends from day 3 through the end of day 9. The semicolon after the last set
            // is needed because a WITH clause must start its statement. privList is placed right
            // after in, so it must already be a parenthesized list.
            sb.Append(@"Declare @SevenDay datetime,@Today datetime
                    set @SevenDay=DATEADD(d,-7,convert(varchar(10),getdate(),23))
                    set @Today=convert(varchar(10),getdate(),23);
                    with t as
                    (
                    select T2.ProductCode,T1.HouseCode,sum(T2.Amount) SevenAmouunt
                    from  SendForm T1 with(nolock)
                    inner join SendDetail T2  with(nolock) on T1.SendCode=T2.SendCode
                    where T1.Status=2 and (T1.FormType=1 or T1.FormType=2)
                    and T1.SendTime>=@SevenDay and T1.SendTime<@Today
                    group by T2.ProductCode,T1.HouseCode
                    )
                    select  QualityPos,ClothesCode,s.ProductName,np.DevelopId,Size,s.Quality,QualityBig,QualitySmall,s.ForOrder,Unrepaired,Broken,OnWay,BrokenOnWay,
                    PurchaseOnway ,StatusName, CAST(IsOff AS int) IsOff ,isnull(SevenAmouunt,0)SevenAmouunt
                    from Storage s
                    inner join Clothes c on s.Productcode=c.ClothesCode 
                    left join  ProductStatus ps on c.StatusID = ps.StatusID
                    left join t  on  s.Productcode=t.ProductCode and s.HouseCode=t.HouseCode
                    left join New_ProductSerial np on c.ProductSerialCode=np.ProductSerialCode
                    where s.HouseCode='" + EscapeSql(houseNo) + "' and c.CategoryCode in " + privList);

            if (!string.IsNullOrEmpty(productCode))
            {
                // Prefix match on product code. With no code, every product in the permitted
                // categories is returned.
                sb.Append(" and s.ProductCode like '" + EscapeSql(productCode) + "%'");
            }

            // Rows are sorted by product code.
            sb.Append(" order by ClothesCode");

            // The caller owns the returned reader and must close it to release the connection.
            return SqlHelper.ExecuteReader(connString, CommandType.Text, sb.ToString());
        }
        #endregion

        /// <summary>
        /// 得到大件库位商品库存
        /// </summary>
        /// <param name="districtCode"></param>
        /// <returns></returns>
        public SqlDataReader GetAllStorageBig(string districtCode)
        {
            // Lists non-zero location stock from LocationStorage in one district, for locations
            // whose BelongTo is '00'.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT l.LocationNo,ls.Quality,ls.ProductCode, c.ClothesName,c.Size FROM dbo.LocationStorage AS ls(nolock)
						JOIN dbo.Location AS l(nolock) ON ls.LocationID = l.LocationID
						JOIN dbo.Clothes AS c(nolock) ON ls.ProductCode = c.ClothesCode
						WHERE ls.Quality != 0 AND l.BelongTo = '00' AND l.DistrictCode = '" + EscapeSql(districtCode) + "'");

            // Sorts by location first, then product, so each location's items come together.
            sb.Append(" ORDER BY l.LocationNo,ProductCode");

            return SqlHelper.ExecuteReader(readOnlyConnString, CommandType.Text, sb.ToString());
        }

        /// <summary>
        /// 得到小件件库位商品库存
        /// </summary>
        /// <param name="districtCode"></param>
        /// <returns></returns>
        public SqlDataReader GetAllStorageSmall(string districtCode)
        {
            // The small-item counterpart reads QualitySmall from Storage. It joins to Location by
            // matching the position code to LocationNo and keeps BelongTo '01' locations in the
            // district. Rows with zero QualitySmall are left out.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select l.LocationNo,s.QualitySmall,s.ProductCode, c.ClothesName,c.Size FROM dbo.Storage AS s(nolock)
						JOIN dbo.Location AS l(nolock) ON s.qualityPos = l.Locationno
						JOIN dbo.Clothes AS c(nolock) ON s.ProductCode = c.ClothesCode
						WHERE s.QualitySmall != 0 AND l.BelongTo = '01' AND l.DistrictCode = '" + EscapeSql(districtCode) + "'");

            sb.Append(" ORDER BY l.LocationNo,ProductCode");

            return SqlHelper.ExecuteReader(readOnlyConnString, CommandType.Text, sb.ToString());
        }

        /// <summary>
        /// 得到商品各库存信息
        /// </summary>
        /// <param name="productCode">商品编码</param>
        /// <returns></returns>
        public DataSet GroupByHouseCode(string productCode)
        {
            // Sums one product's stock per warehouse, counting only warehouses that are not
            // cancelled. ForOrder and Quality are cast to nvarchar while OnWay stays numeric, so
            // readers of the DataSet see the first two as strings.
            sql = "select s.HouseCode,cast(sum(ForOrder) as nvarchar) ForOrder,cast(sum(Quality) as nvarchar) Quality,sum(OnWay) OnWay from Storage s,StoreHouse h where ProductCode='" + EscapeSql(productCode) + "'  and s.HouseCode=h.HouseCode and h.IsCancelled=0  group by s.HouseCode";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        /// <summary>
        /// 得到三城库容报表
        /// </summary>
        /// <param name="productCode">商品编码</param>
        /// <returns></returns>
        public DataSet Get3CityStock(string productCode)
        {
            // Uses the same seven-day window and send-form filter as GetAllStorage but totals per
            // product across all warehouses. It then left-joins onto View_zxjStorageResult by its
            // 编码 column, and isnull puts 0 in the weekly column for products with no shipments.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"Declare @SevenDay datetime,@Today datetime
                set @SevenDay=DATEADD(d,-7,convert(varchar(10),getdate(),23))
                set @Today=convert(varchar(10),getdate(),23);
                with t as
                (
                select T2.ProductCode ProductCode,sum(T2.Amount) SevenAmouunt
                from  SendForm T1 with(nolock)
                inner join SendDetail T2  with(nolock) on T1.SendCode=T2.SendCode
                where T1.Status=2 and (T1.FormType=1 or T1.FormType=2)
                and T1.SendTime>=@SevenDay and T1.SendTime<@Today
                group by T2.ProductCode
                )
                select View_zxjStorageResult.*,isnull(t.SevenAmouunt,0 )as 周销量统计 from View_zxjStorageResult
                left join t on View_zxjStorageResult.编码=t.productcode");

            // The product filter is applied only when a code is given; otherwise the whole view is
            // returned.
            if (!string.IsNullOrEmpty(productCode))
            {
                sbSql.Append(" where t.Productcode='" + EscapeSql(productCode) + "'");
            }

            sbSql.Append(" order by ProductCode");

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sbSql.ToString());
        }

        /// <summary>
        /// 得到三城库容报表(WMS)
        /// </summary>
        /// <param name="productCode">商品编码</param>
        /// <returns></returns>
        public DataSet Get3CityStock4WMS(string productCode)
        {
            // Builds the same query text as Get3CityStock and runs it on connString.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"Declare @SevenDay datetime,@Today datetime
                set @SevenDay=DATEADD(d,-7,convert(varchar(10),getdate(),23))
                set @Today=convert(varchar(10),getdate(),23);
                with t as
                (
                select T2.ProductCode ProductCode,sum(T2.Amount) SevenAmouunt
                from  SendForm T1 with(nolock)
                inner join SendDetail T2  with(nolock) on T1.SendCode=T2.SendCode
                where T1.Status=2 and (T1.FormType=1 or T1.FormType=2)
                and T1.SendTime>=@SevenDay and T1.SendTime<@Today
                group by T2.ProductCode
                )
                select View_zxjStorageResult.*,isnull(t.SevenAmouunt,0 )as 周销量统计 from View_zxjStorageResult
                left join t on View_zxjStorageResult.编码=t.productcode");

            if (!string.IsNullOrEmpty(productCode))
            {
                sbSql.Append(" where t.Productcode='" + EscapeSql(productCode) + "'");
            }

            sbSql.Append(" order by ProductCode");

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sbSql.ToString());
        }

        #region Status
        /// <summary>
        /// Returns the status-code rows for the given status type.
        /// </summary>
        public DataSet GetStatus(string strStatusType)
        {
            sql = "ProcStatusCodeInfo";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = strStatusType;

            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }
        #endregion
        #region LocationStorageQuery
        /// <summary>
        /// index is passed through as the procedure's first parameter, ahead of product and
        /// warehouse.
        /// </summary>
        public DataSet LocationStorageQuery(int index, string productCode, string houseCode)
        {
            sql = "ProcLocationStorageQuery";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = index;
            sprs[1].Value = productCode;
            sprs[2].Value = houseCode;
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }
        /// <summary>
        /// Same as LocationStorageQuery, but looks rows up by location number.
        /// </summary>
        public DataSet LocationStorageQueryByLocation(int index, string locationNo)
        {
            sql = "ProcLocationStorageQueryByLocation";
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sprs[0].Value = index;
            sprs[1].Value = locationNo;
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, sql, sprs);
        }
        #endregion
        #region 检查一个单品在什么库的库存是否足够
        /// <summary>
        /// 检查一个单品在什么库的库存是否足够
        /// </summary>
        /// <param name="housecode">仓库编号</param>
        /// <param name="productCode">商品编码</param>
        /// <param name="formcode">订单编号</param>
        /// <param name="suitRowNo">订单行ID</param>
        /// <param name="suitCode">套件编码</param>
        /// <param name="amount">商品数量</param>
        /// <returns>库存是否够</returns>
        public bool IsOOSByOrder(string housecode, string productCode, long formcode, int suitRowNo, string suitCode, int amount)
        {
            // Builds named parameters rather than using the cache, so the names must match the
            // procedure's and their order does not matter. It runs on CurrentConnection instead of
            // a connection string.
            sql = "ProcStorageIsOOSByOrder";
            SqlParameter[] sprs = new SqlParameter[6];
            sprs[0] = new SqlParameter("@housecode", housecode);
            sprs[1] = new SqlParameter("@productCode", productCode);
            sprs[2] = new SqlParameter("@formcode", formcode);
            sprs[3] = new SqlParameter("@suitRowNo", suitRowNo);
            sprs[4] = new SqlParameter("@suitCode", suitCode);
            sprs[5] = new SqlParameter("@amount", amount);
            //转成带局部调用
            object result = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.StoredProcedure, sql, sprs);
            // Converts the first column of the first row. If no row comes back, ExecuteScalar
            // gives null and Convert.ToBoolean turns that into false.
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// 检查一个单品在什么库的库存是否足够
        /// </summary>
        /// <param name="housecode">仓库编号</param>
        /// <param name="productCode">商品编码</param>
        /// <param name="lineId">线路ID</param>
        /// <param name="amount">商品数量</param>
        /// <returns>库存是否够</returns>
        public bool IsOOSByOrder(string housecode, long lineId, string productCode, int amount)
        {
            // The line-id variant takes four named parameters and has the same result rules as the
            // order overload above.
            sql = "ProcStorageIsOOSByOrderLineId";
            SqlParameter[] sprs = new SqlParameter[4];
            sprs[0] = new SqlParameter("@housecode", housecode);
            sprs[1] = new SqlParameter("@LineId", lineId);
            sprs[2] = new SqlParameter("@productCode", productCode);
            sprs[3] = new SqlParameter("@amount", amount);
            //转成带局部调用
            object result = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.StoredProcedure, sql, sprs);
            return Convert.ToBoolean(result);
        }
        #endregion

        #region 新增箱子统计
        /// <summary>
        /// 获取订单箱子消耗统计
        /// </summary>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="beginTime">订单出库开始时间</param>
        /// <param name="endTime">订单出库始时间</param>
        /// <param name="boxType">箱子名称</param>
        /// <param name="boxTypeList">箱子名称列表</param>
        /// <returns>箱子统计结果</returns>
        public DataSet OrderBoxConsumeStat(string houseCode, string beginTime, string endTime, string boxType, string boxTypeList)
        {
            // Every input except boxTypeList is escaped here, because each one is concatenated
            // into SQL text below; codes from boxTypeList are escaped one by one inside the loop.
            houseCode = EscapeSql(houseCode);
            beginTime = EscapeSql(beginTime);
            endTime = EscapeSql(endTime);
            boxType = EscapeSql(boxType);
            string condition = "";//sql条件
            string boxType2 = "";//批量处理箱子名称
            // A filter gets a leading and only when condition already holds text, so the first
            // filter present starts the clause.
            if ((houseCode != ""))
            {
                if (condition != "")
                {
                    condition = condition + " and houseCode in('" + houseCode + "')";
                }
                else
                {
                    condition = condition + "  houseCode in('" + houseCode + "')";
                }
            }
            // The packing-time range is added only when both bounds are given, and a lone bound is
            // ignored. between includes both ends.
            if ((beginTime != "") && (endTime != ""))
            {
                if (condition != "")
                {
                    condition = condition + " and PackTime between '" + beginTime + "' and '" + endTime + "'";
                }
                else
                {
                    condition = condition + "  PackTime between '" + beginTime + "' and '" + endTime + "'";
                }
            }
            if (boxType != "") //查询单个箱子
            {
                // Each B code has a paired BX code. A box number matches, ignoring case, if it
                // equals the B code, the BX code, or the BX code with BX replaced by Box; for B3
                // that means B3, BX007 or Box007. A code outside B1 to B9 leaves boxType2 empty.
                switch (boxType)
                {
                    case "B1":
                        boxType2 = "BX005";
                        break;
                    case "B2":
                        boxType2 = "BX006";
                        break;
                    case "B3":
                        boxType2 = "BX007";
                        break;
                    case "B4":
                        boxType2 = "BX008";
                        break;
                    case "B5":
                        boxType2 = "BX009";
                        break;
                    case "B6":
                        boxType2 = "BX011";
                        break;
                    case "B7":
                        boxType2 = "BX001";
                        break;
                    case "B8":
                        boxType2 = "BX002";
                        break;
                    case "B9":
                        boxType2 = "BX003";
                        break;
                }
                if (condition != "")
                {
                    condition = condition + " and (UPPER(BoxNo)=UPPER('" + boxType + "') or UPPER(BoxNo)=UPPER('" + boxType2 + "') OR UPPER(BoxNo)=UPPER(REPLACE('" + boxType2 + "','BX','Box')))";
                }
                else
                {
                    condition = condition + "  (UPPER(BoxNo)=UPPER('" + boxType + "') or UPPER(BoxNo)=UPPER('" + boxType2 + "') OR UPPER(BoxNo)=UPPER(REPLACE('" + boxType2 + "','BX','Box')))";
                }
            }
            // A query is built only if at least one filter was added.
            if (condition != "")
            {
                if (boxType != "") //查询单个箱子
                {
                    // Single-box mode returns one row holding the B code, its BX code and the
                    // summed OrderAmount, where isnull gives 0 when nothing matches. boxTypeList
                    // is not used in this case.
                    this.sql = @"SELECT '" + boxType + "' AS BoxType,'" + boxType2 + "' AS BoxType1,isnull(SUM(OrderAmount),0) AS ProductNumber " +
                    "FROM dbo.OrderForm a  " +
                    "JOIN dbo.OrderDetail b ON a.formCode=b.formCode WHERE " + condition;
                }
                else
                {
                    this.sql = "";
                    string boxType3 = "";

                    // List mode needs a non-null boxTypeList, and empty entries such as those from
                    // a trailing comma are skipped. Each code yields one parenthesized SELECT with
                    // the shared condition plus its own box match. For example, B1,B2 gives one
                    // row per code.
                    string[] boxList = boxTypeList.Split(',');
                    foreach (string boxCode in boxList)
                    {
                        if (boxCode != "")
                        {
                            switch (boxCode)
                            {
                                case "B1":
                                    boxType3 = "BX005";
                                    break;
                                case "B2":
                                    boxType3 = "BX006";
                                    break;
                                case "B3":
                                    boxType3 = "BX007";
                                    break;
                                case "B4":
                                    boxType3 = "BX008";
                                    break;
                                case "B5":
                                    boxType3 = "BX009";
                                    break;
                                case "B6":
                                    boxType3 = "BX011";
                                    break;
                                case "B7":
                                    boxType3 = "BX001";
                                    break;
                                case "B8":
                                    boxType3 = "BX002";
                                    break;
                                case "B9":
                                    boxType3 = "BX003";
                                    break;
                            }
                            // The first code starts the text, and each later one is joined with
                            // union; this relies on this.sql being set to empty just before the
                            // loop. union also drops identical rows, so a code listed twice
                            // appears once.
                            if (this.sql != "")
                            {
                                this.sql = this.sql + " union (SELECT '" + EscapeSql(boxCode) + "' AS BoxType,'" + boxType3 + "' AS BoxType1,isnull(SUM(OrderAmount),0) AS ProductNumber " + "FROM dbo.OrderForm a(nolock) " + "JOIN dbo.OrderDetail b(nolock) ON a.formCode=b.formCode WHERE " + condition + " and (UPPER(BoxNo)=UPPER('" + EscapeSql(boxCode) + "') or UPPER(BoxNo)=UPPER('" + boxType3 + "') OR UPPER(BoxNo)=UPPER(REPLACE('" + boxType3 + "','BX','Box'))))";
                            }
                            else
                            {
                                this.sql = "(SELECT '" + EscapeSql(boxCode) + "' AS BoxType,'" + boxType3 + "' AS BoxType1,isnull(SUM(OrderAmount),0) AS ProductNumber " +
                                "FROM dbo.OrderForm a(nolock)  " +
                                "JOIN dbo.OrderDetail b(nolock) ON a.formCode=b.formCode WHERE " + condition + " and (UPPER(BoxNo)=UPPER('" + EscapeSql(boxCode) + "') or UPPER(BoxNo)=UPPER('" + boxType3 + "') OR UPPER(BoxNo)=UPPER(REPLACE('" + boxType3 + "','BX','Box'))))";
                            }
                        }
                    }
                }
            }
            else
            {
                // With no filter at all nothing is queried: sql is cleared and the method returns
                // a DataSet holding one empty table, so callers can still read Tables[0].
                this.sql = "";
                DataSet emptyResult = new DataSet();
                emptyResult.Tables.Add();
                return emptyResult;
            }
            // Runs on readOnlyConnString, and this.sql keeps the final text after the method
            // returns.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, this.sql);
        }
        #endregion

        #region  通过订单查询产品消耗箱子数量统计

        /// <summary>
        /// 获取订单产品消耗箱子统计  
        /// </summary>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="beginTime">订单出库开始时间</param>
        /// <param name="endTime">订单出库始时间</param>
        /// <param name="boxType">箱子名称</param>
        /// <returns>箱子统计结果</returns>
        public int GetOrderBoxCount(string houseCode, string beginTime, string endTime, string boxType)
        {
            // Builds the same condition as OrderBoxConsumeStat, escaping every input first, but
            // counts OrderForm rows instead of summing detail amounts.
            houseCode = EscapeSql(houseCode);
            beginTime = EscapeSql(beginTime);
            endTime = EscapeSql(endTime);
            boxType = EscapeSql(boxType);
            string condition = "";//sql条件
            if ((houseCode != ""))
            {
                if (condition != "")
                {
                    condition = condition + " and houseCode in('" + houseCode + "')";
                }
                else
                {
                    condition = condition + "  houseCode in('" + houseCode + "')";
                }
            }
            if ((beginTime != "") && (endTime != ""))
            {
                if (condition != "")
                {
                    condition = condition + " and PackTime between '" + beginTime + "' and '" + endTime + "'";
                }
                else
                {
                    condition = condition + "  PackTime between '" + beginTime + "' and '" + endTime + "'";
                }
            }
            // Same B-to-BX mapping and three-way box match as OrderBoxConsumeStat.
            if (boxType != "") //查询单个箱子
            {
                string boxType2 = "";
                switch (boxType)
                {
                    case "B1":
                        boxType2 = "BX005";
                        break;
                    case "B2":
                        boxType2 = "BX006";
                        break;
                    case "B3":
                        boxType2 = "BX007";
                        break;
                    case "B4":
                        boxType2 = "BX008";
                        break;
                    case "B5":
                        boxType2 = "BX009";
                        break;
                    case "B6":
                        boxType2 = "BX011";
                        break;
                    case "B7":
                        boxType2 = "BX001";
                        break;
                    case "B8":
                        boxType2 = "BX002";
                        break;
                    case "B9":
                        boxType2 = "BX003";
                        break;
                }
                if (condition != "")
                {
                    condition = condition + " and (UPPER(BoxNo)=UPPER('" + boxType + "') or UPPER(BoxNo)=UPPER('" + boxType2 + "') OR UPPER(BoxNo)=UPPER(REPLACE('" + boxType2 + "','BX','Box')))";
                }
                else
                {
                    condition = condition + "  (UPPER(BoxNo)=UPPER('" + boxType + "') or UPPER(BoxNo)=UPPER('" + boxType2 + "') OR UPPER(BoxNo)=UPPER(REPLACE('" + boxType2 + "','BX','Box')))";
                }
            }
            // With no filter, sql is cleared and 0 is returned without a query.
            if (condition != "")
            {
                this.sql = "SELECT COUNT(*) AS BoxNumber FROM dbo.OrderForm(nolock)  where " + condition;
            }
            else
            {
                this.sql = "";
                return 0;
            }
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, this.sql);
            // COUNT(*) always yields one row, so the else branch applies only if the table comes
            // back empty.
            if (ds.Tables[0].Rows.Count > 0) return Convert.ToInt32(ds.Tables[0].Rows[0]["BoxNumber"]);
            else return 0;
        }
        #endregion

        #region 根据箱子名称获取箱名称
        /// <summary>
        /// 根据箱子名称获取箱名称
        /// </summary>
        /// <param name="boxName">箱子名称</param>
        /// <returns>箱名称</returns>
        public string getBoxCode(string boxName)
        {
            // Maps B1 to B9 to a product name made of the code followed by 号箱. Any other name
            // leaves boxcode empty, and the lookup still runs with that value.
            string boxcode = "";
            switch (boxName)
            {
                case "B1":
                    boxcode = "B1号箱";
                    break;
                case "B2":
                    boxcode = "B2号箱";
                    break;
                case "B3":
                    boxcode = "B3号箱";
                    break;
                case "B4":
                    boxcode = "B4号箱";
                    break;
                case "B5":
                    boxcode = "B5号箱";
                    break;
                case "B6":
                    boxcode = "B6号箱";
                    break;
                case "B7":
                    boxcode = "B7号箱";
                    break;
                case "B8":
                    boxcode = "B8号箱";
                    break;
                case "B9":
                    boxcode = "B9号箱";
                    break;
            }
            // Unlike the other text queries in this class, the name is bound as a parameter rather
            // than spliced in.
            this.sql = "select * from Storage(nolock) where ProductName=@ProductName";
            SqlParameter[] sqlparm = { new SqlParameter("@ProductName", SqlDbType.VarChar) };
                sqlparm[0].Value = boxcode;
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, this.sql, sqlparm);
            // Returns the ProductCode of the first matching Storage row, or an empty string when
            // none matches.
            if (ds.Tables[0].Rows.Count > 0) return ds.Tables[0].Rows[0]["ProductCode"].ToString();
            else return "";
        }
        #endregion

        #region 可售占用商品查询
        /// <summary>
        /// 可售占用商品查询
        /// </summary>
        /// <param name="houseCode">仓库</param>
        /// <param name="productCode">商品</param>
        /// <returns>可售占用统计</returns>
        public DataSet StorageForOrderOccupyQuery(string houseCode, string productCode)
        {
            // Parameters are built by name as VarChar with no length, so SqlClient takes each size
            // from its value.
            sql = "ProcStorageForOrderOccupyQuery";
            SqlParameter[] sprs = new SqlParameter[] { 
                new SqlParameter("@HouseCode", SqlDbType.VarChar), 
                new SqlParameter("@ProductCode", SqlDbType.VarChar) 
            };
            sprs[0].Value = houseCode;
            sprs[1].Value = productCode;
            // Runs on readOnlyConnString and returns the procedure's result sets unchanged.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, sprs);
        }
        #endregion

        #region 新库区货位库存查询列表分页

        public DataSet PagingLocationStorageByCondition(string houseCode, string houseTypeName, string districtCode, string districtName, string belongTo, int pageSize, int pageNo, out int recordsCount, out int pagesCount)
        {

            sql = "ProcPagingLocationStorageByCondition";
            // Seven inputs fill positions 0 to 6 in the procedure's order, and the record and page
            // totals come back in positions 7 and 8.
            SqlParameter[] sprs = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            //存储过程传入参数
            sprs[0].Value = houseCode;
            sprs[1].Value = houseTypeName;
            sprs[2].Value = districtCode;
            sprs[3].Value = districtName;
            sprs[4].Value = belongTo;
            sprs[5].Value = pageSize;
            sprs[6].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, sql, sprs);

            // Read after ExecuteDataset has consumed every result set, which is when output values
            // are available.
            recordsCount = Convert.ToInt32(sprs[7].Value);
            pagesCount = Convert.ToInt32(sprs[8].Value);

            return ds;
        }
        #endregion

        /// <summary>
        /// 是否直送
        /// </summary>
        /// <param name="areaId">地区编号</param>
        /// <param name="skuIds">商品编码</param>
        /// <param name="newWarehouseId">新库房编码</param>
        /// <returns></returns>
        public bool DirectSendAPI(string areaId, string skuIds, out string newWarehouseId)
        {
            // Calls CheckOrder_Warehouse on CurrentConnection with an area id and a product list.
            // The warehouse id, up to 20 characters, and the no-stock flag are InputOutput
            // parameters read after execution.
            sql = "CheckOrder_Warehouse";
            SqlParameter pNewWarehouseId = new SqlParameter("@NewWarehouseId", SqlDbType.VarChar, 20);
            pNewWarehouseId.Direction = ParameterDirection.InputOutput;

            SqlParameter pIsNoStock = new SqlParameter("@isNoStock", SqlDbType.Bit);
            pIsNoStock.Direction = ParameterDirection.InputOutput;

            SqlParameter[] sprs = { 
                                      new SqlParameter("@AreaId", areaId)
                                    , new SqlParameter("@Products", skuIds)
                                    , pNewWarehouseId
                                    , pIsNoStock
                                  };

            // The procedure's result sets are not read; only the two parameters carry results
            // back.
            SqlHelper.ExecuteNonQuery(CurrentConnection, System.Data.CommandType.StoredProcedure, sql, sprs);
            // A DBNull warehouse id becomes an empty string. The method returns the isNoStock flag
            // itself, and a DBNull flag makes Convert.ToBoolean throw.
            newWarehouseId = pNewWarehouseId.Value.ToString();
            return Convert.ToBoolean(pIsNoStock.Value);
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, turning
            // A'B into A''B. Null stays null, and percent or underscore characters are left
            // unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
