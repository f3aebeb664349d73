/*
 * Stores and reads self-assembled suit products (自主组套) and their detail lines, using stored
 * procedures and a few inline SQL queries. Each method puts a procedure name or SQL text into the
 * inherited sql field, builds its parameters, and runs it through SqlHelper. Most calls use
 * connString; the two custom-suit import lookups at the end use CurrentConnection instead.
 * Parameter sets for procedures come from SqlHelperParameterCache in the procedure's declared
 * order, so values are assigned by index. IsUsedCode and IsUsedName check the SP_SelfSuit table
 * for an existing code or name. ClearDetail and AddDetail both act on detail lines through the
 * suit code.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// 自主组套产品
    /// </summary>
    public class SelfSuitData : DalBase
    {
        /// <summary>
        /// 增加自主组合产品
        /// </summary>
        /// <param name="pSelfCode">自主组合编码</param>
        /// <param name="pSelfName">自主组合名称</param>
        /// <param name="pAmount">自主组合数量</param>
        /// <param name="pDiscount">返点折扣</param>
        /// <param name="pBeginTime">自主组合开始时间</param>
        /// <param name="pEndTime">自主组合结束时间</param>
        /// <param name="pIsTrue">组合是否有效</param>
        /// <param name="pQuotaPrice">定价</param>
        /// <returns>存储过程返回的输出值</returns>
        public int Add(string pSelfCode, string pSelfName, int pAmount,
            decimal pDiscount, DateTime pBeginTime, DateTime pEndTime, bool pIsTrue, decimal pQuotaPrice)
        {
            sql = "ProcSP_SelfSuitInsert";
            // GetSpParameterSet returns the procedure's parameters in their declared order, so
            // each index below must match that position in ProcSP_SelfSuitInsert. If the
            // procedure's parameter list were reordered, every value would land in the wrong slot.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSelfCode;
            parameters[1].Value = pSelfName;
            parameters[2].Value = pAmount;
            parameters[3].Value = pDiscount;
            parameters[4].Value = pBeginTime;
            parameters[5].Value = pEndTime;
            parameters[6].Value = pIsTrue;
            parameters[7].Value = pQuotaPrice;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
            // The ninth slot comes after the eight inputs and is read back as the method's result.
            // It is read only after ExecuteNonQuery returns, because that is when output parameter
            // values are filled in.
            return Convert.ToInt32(parameters[8].Value);
        }

        /// <summary>
        /// 删除自主组合产品
        /// </summary>
        /// <param name="pSelfCode">自主组合编码</param>
        public void Delete(string pSelfCode)
        {
            // Only the suit code is sent; the procedure decides which rows are removed with it.
            sql = "ProcSP_SelfSuitDelete";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSelfCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 修改自主组合产品
        /// </summary>
        /// <param name="pSelfCode">自主组合编码</param>
        /// <param name="pSelfName">自主组合名字</param>
        /// <param name="pAmount">自主组合件数</param>
        /// <param name="pDiscount">返点折扣</param>
        /// <param name="pBeginTime">自主组合开始时间</param>
        /// <param name="pEndTime">自主组合结束时间</param>
        /// <param name="pIsTrue">组合是否有效</param>
        /// <param name="pQuotaPrice">定价</param>
        public void Edit(string pSelfCode, string pSelfName, int pAmount,
            decimal pDiscount, DateTime pBeginTime, DateTime pEndTime, bool pIsTrue, decimal pQuotaPrice)
        {
            // Takes the same eight values in the same index order as Add, but no output slot is
            // read, so the method returns nothing.
            sql = "ProcSP_SelfSuitUpdate";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSelfCode;
            parameters[1].Value = pSelfName;
            parameters[2].Value = pAmount;
            parameters[3].Value = pDiscount;
            parameters[4].Value = pBeginTime;
            parameters[5].Value = pEndTime;
            parameters[6].Value = pIsTrue;
            parameters[7].Value = pQuotaPrice;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 查看自主组合产品
        /// </summary>
        public DataSet View(string pSelfCode)
        {
            // Returns every result set the procedure produces, one DataTable each, in the order
            // the procedure emits them.
            sql = "ProcSP_SelfSuitView";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSelfCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);

        }

        /// <summary>
        /// 读取自主组套详细信息
        /// </summary>
        /// <param name="pSelfCode">自主组套编码</param>
        public DataSet ViewRelation(string pSelfCode)
        {
            // Uses the same single-code parameter layout as View, but a different procedure, so
            // the suit code is again at index 0.
            sql = "ProcSP_SelfSuitRelationView";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSelfCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 查询所有自主组合
        /// </summary>
        public DataSet ListAll()
        {
            // Takes no parameters, so which suits are listed depends only on the procedure.
            // ListValid follows the same pattern with a different procedure.
            sql = "ProcSP_SelfSuitSelectAll";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql);

        }

        /// <summary>
        /// 查询有效的并且在有效日期内的自主组合
        /// </summary>
        public DataSet ListValid()
        {
            sql = "ProcSP_SelfSuitSelectValid";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql);
        }

        /// <summary>
        /// 增加组合产品明细
        /// </summary>
        /// <param name="pSelfCode">组合产品编码</param>
        /// <param name="pProductCode">产品编码</param>
        /// <param name="pProductName">产品名称</param>
        /// <param name="pMustNum">产品数量</param>
        /// <param name="OrderBy">排序</param>
        /// <param name="pProductList">可替换产品</param>
        /// <param name="pClassType">产品分类类型</param>
        public void AddDetail(string pSelfCode, string pProductCode, string pProductName,
            int pMustNum, int OrderBy, string pProductList, string pClassType) // 2012.08.30 添加 产品可替换集合
        {
            // Sends seven values in the procedure's declared order. The replaceable-product list
            // and the class type fill the last two slots, so they must stay after OrderBy.
            sql = "ProcSP_SelfDetailInsert";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSelfCode;
            parameters[1].Value = pProductCode;
            parameters[2].Value = pProductName;
            parameters[3].Value = pMustNum;
            parameters[4].Value = OrderBy;
            parameters[5].Value = pProductList;
            parameters[6].Value = pClassType; // 2012.08.30 产品分类类型
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 清除组合产品明细
        /// </summary>
        /// <param name="pSelfCode">组合产品编码</param>
        public void ClearDetail(string pSelfCode)
        {
            // Clears a suit's detail lines by code alone. Calling it before a series of AddDetail
            // calls lets a suit's details be replaced as a whole.
            sql = "ProcSP_SelfDetailClear";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pSelfCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 组合产品编码是否使用过
        /// </summary>
        /// <param name="pSelfCode">组合产品编码</param>
        /// <returns>true false</returns>
        public bool IsUsedCode(string pSelfCode)
        {
            // ExecuteScalar gives null when no row matches and 1 when one does. Convert.ToBoolean
            // turns null into false and 1 into true, so any existing code yields true. A null code
            // is sent as an empty string, so it matches only a row whose SelfCode is empty.
            string sql = "select 1 from SP_SelfSuit Where SelfCode=@SelfCode";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@SelfCode", pSelfCode ?? string.Empty));
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// 组合产品名称是否被使用
        /// </summary>
        /// <param name="pSelfName">组合产品名称</param>
        /// <returns>true false</returns>
        public bool IsUsedName(string pSelfName)
        {
            // Same pattern as IsUsedCode, but on SelfName. For example, an unused name makes
            // ExecuteScalar return null, which converts to false.
            string sql = "select 1 from SP_SelfSuit Where SelfName=@SelfName";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@SelfName", pSelfName ?? string.Empty));
            return Convert.ToBoolean(result);

        }

        /// <summary>
        /// 链接ERPWeb数据库  读取自主组合的内容
        /// </summary>
        public DataSet GetWebProduct(string suitType)
        {
            sql = "ProcSP_SelfDetailSelectWeb";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            // The suit type is the procedure's only parameter, so the result depends only on that
            // value.
            parameters[0].Value = suitType; // 2012.08.30 添加产品分类类型参数
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 自主组套已选商品
        /// </summary>
        /// <param name="selfCode">组套代码</param>
        public DataSet GetRelationProduct(string selfCode, string suitType) // 2012.08.30 添加产品分类类型参数
        {
            sql = "ProcSP_SelfDetailSelect";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            // The suit code goes first and the suit type second, matching the procedure's
            // parameter order rather than any name lookup.
            parameters[0].Value = selfCode;
            parameters[1].Value = suitType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 定制组套关系导入获取组套关联产品信息
        /// </summary>
        /// <param name="selfCode">组套编码</param>
        /// <param name="selfType">组套类型</param>
        /// <returns>组套信息</returns>
        public DataSet GetRelationProductForCustomSuitImport(string selfCode, string selfType)
        {
            // The parameters are matched by name, so unlike the cached procedure sets their order
            // in the array does not matter. A null code or type is sent as an empty string.
            sql = "select ProductCode FROM dbo.SP_SelfRelation WHERE SelfCode =@SelfCode AND SelfType =@SelfType";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@SelfCode", selfCode ?? string.Empty),
                new SqlParameter("@SelfType", selfType ?? string.Empty)
            };
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql, parameters);
        }


        /// <summary>
        /// Returns the w_P_PCID values from w_Cateselect for one PCID. The nolock hint means the
        /// read does not wait on other transactions' locks and may see rows they have not
        /// committed.
        /// </summary>
        public DataSet GetCategorysFOrCustomSuitImport(string categoryId)
        {
            sql = "select w_P_PCID from w_Cateselect(nolock) a WHERE PCID=@CategoryId";
            // Unlike the other lookups, a null categoryId is sent as DBNull.Value rather than an
            // empty string. Under SQL Server's default ANSI_NULLS behaviour, PCID=NULL then
            // matches no row.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql, new SqlParameter("@CategoryId", (object)categoryId ?? DBNull.Value));
        }
    }
}
