/*
 * Maintains data-dictionary categories through stored procedures, each tied to a product or root
 * code. Parameters come from SqlHelperParameterCache, which discovers each procedure's parameter
 * list, and values are assigned by position. The positions must therefore match the order in which
 * each procedure declares its parameters. Add and Delete report their outcome through a parameter
 * read back after execution, while the list methods return the DataSet the procedures produce.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product.DictData
{
    /// <summary>
    ///数据字典分类
    /// </summary>
    public class DictCategory :DalBase 
    {
        /// <summary>
        /// 新增分类
        /// </summary>
        /// <param name="pCategoryCode">类别ID</param>
        /// <param name="pProductCode">商品类别</param>
        /// <param name="pCategoryName">类别名</param>
        /// <returns></returns>
        public bool Add(string pCategoryCode, string pProductCode, string pCategoryName)
        {
            sqlCommand = "ProcDictCategoryInsert";
            // Positions 0–2 receive the inputs. Position 3 is read only after ExecuteNonQuery, so
            // the procedure's fourth parameter carries the success flag.
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            sqlParams[0].Value = pCategoryCode;
            sqlParams[1].Value = pProductCode;
            sqlParams[2].Value = pCategoryName;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlCommand, sqlParams);
            // Convert.ToBoolean turns the procedure's returned value into true or false. This is
            // the only signal of whether the insert took effect.
            return Convert.ToBoolean(sqlParams[3].Value);
        }

        /// <summary>
        /// 修改分类
        /// </summary>
        /// <param name="pCategoryCode">分类ID</param>
        /// <param name="pRootCode">所属商品Id</param>
        /// <param name="pCategoryName">分类名称</param>
        public void Edit(string pCategoryCode, string pRootCode, string pCategoryName)
        {
            sqlCommand = "ProcDictCategoryUpdate";
            // Same positional order as Add: code, root code, name. No result is read back, so
            // failures surface only as exceptions.
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            sqlParams[0].Value = pCategoryCode;
            sqlParams[1].Value = pRootCode;
            sqlParams[2].Value = pCategoryName;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlCommand, sqlParams);
        }

        /// <summary>
        /// 查看分类信息
        /// </summary>
        public void View()
        { }

        /// <summary>
        /// 查看所有的分类信息
        /// </summary>
        /// <returns></returns>
        public DataSet ListAll()
        {
            sqlCommand = "ProcDictCategorySelectAll";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlCommand);
        }

        //查看指定商品下分类树
        public DataSet ListByProductCode(string pProductCode)
        {
            // The product code fills the procedure's first parameter. The result is whatever
            // DataSet the procedure selects for that root code.
            sqlCommand = "ProcDictCategorySelectByRootCode";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            sqlParams[0].Value = pProductCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlCommand, sqlParams);
        }

        /// <summary>
        /// 删除分类
        /// </summary>
        /// <param name="categoryCode">分类编码</param>
        /// <param name="rootCode">所属商品编码</param>
        /// <returns></returns>
        public bool Delete(string categoryCode, string rootCode)
        {
            // The bracketed name is passed to the parameter cache as written.
            sqlCommand = "[ProcDictCategoryDelete]";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            sqlParams[0].Value = categoryCode;
            sqlParams[1].Value = rootCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlCommand, sqlParams);
            // The third parameter, read after execution, carries the delete result, converted to
            // bool the same way as in Add.
            return Convert.ToBoolean(sqlParams[2].Value);
        }
    }
}
