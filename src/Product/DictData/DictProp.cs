/*
 * Manages property entries of the product dictionary, each identified by a root code, a category
 * code and a property number. Each method runs one stored procedure whose cached parameter set is
 * filled by position against connString: Add reports a flag from an output slot, Edit updates an
 * entry, two selects return one property or all of a category's, and SelectProductPropName turns
 * six property codes into names through output slots.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product.DictData
{
    /// <summary>
    /// 字典表属性类
    /// </summary>
    public class DictProp : DalBase
    {
        /// <summary>
        /// 添加字典表属性
        /// </summary>
        /// <param name="pRootCode">根编码</param>
        /// <param name="pCategoryCode">类别编码</param>
        /// <param name="pParaNo">属性编号</param>
        /// <param name="pPropCode">属性编码</param>
        /// <param name="pPropName">属性名称</param>
        public bool Add(string pRootCode, string pCategoryCode, int pParaNo, string pPropCode, string pPropName)
        {
            strProcName = "ProcDictPropInsert";
            // Slots 0 to 4 follow the procedure's input order; slot 5 is left for the procedure to
            // fill.
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pRootCode;
            arrParam[1].Value = pCategoryCode;
            arrParam[2].Value = pParaNo;
            arrParam[3].Value = pPropCode;
            arrParam[4].Value = pPropName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);

            // The flag in slot 5 becomes the result; a DBNull there would make Convert.ToBoolean
            // throw.
            return Convert.ToBoolean(arrParam[5].Value);

        }

        /// <summary>
        /// 更改字典表属性
        /// </summary>
        /// <param name="pRootCode">根编码</param>
        /// <param name="pCategoryCode">类别编码</param>
        /// <param name="pParaNo">属性编号</param>
        /// <param name="pPropCode">属性编码</param>
        /// <param name="pPropName">属性名称</param>
        public void Edit(string pRootCode, string pCategoryCode, int pParaNo, string pPropCode, string pPropName)
        {
            strProcName = "ProcDictPropUpdate";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pRootCode;
            arrParam[1].Value = pCategoryCode;
            arrParam[2].Value = pParaNo;
            arrParam[3].Value = pPropCode;
            arrParam[4].Value = pPropName;

            // The affected-row count from ExecuteNonQuery is discarded, so the caller cannot tell
            // whether an entry changed.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);
        }

        /// <summary>
        /// 根据根编码、类别编码、属性编号获取属性
        /// </summary>
        /// <param name="pRootCode">根编号</param>
        /// <param name="pCategoryCode">类别编号</param>
        /// <param name="pParaNo">属性编号</param>
        /// <returns>指定的属性DataSet</returns>
        public DataSet GetPropByParaNo(string pRootCode, string pCategoryCode, int pParaNo)
        {
            strProcName = "ProcDictPropSelect";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pRootCode;
            arrParam[1].Value = pCategoryCode;
            arrParam[2].Value = pParaNo;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProcName, arrParam);
        }

        /// <summary>
        /// 根据根编码和类别编码获取所有属性值（删除时使用）
        /// </summary>
        /// <param name="pRootCode">根编码</param>
        /// <param name="pCategoryCode">类别编码</param>
        /// <returns>指定类别所有属性值DataSet</returns>
        public DataSet GetPropAllPara(string pRootCode, string pCategoryCode)
        {
            // Without a property number this call is scoped only by the root and category codes.
            strProcName = "ProcDictPropSelectAllPara";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pRootCode;
            arrParam[1].Value = pCategoryCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProcName, arrParam);
        }

        /// <summary>
        /// 测试用 通过存储过程返回product属性名称
        /// </summary>
        /// <param name="pRootCode">根编码</param>
        /// <param name="pCategoryCode">类别编码</param>
        /// <param name="arrCode">属性编码(6个)</param>
        /// <returns>产品属性名称数组</returns>
        public string[] SelectProductPropName(string pRootCode, string pCategoryCode, string[] arrCode)
        {
            strProcName = "ProcDictPropSelectName";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pRootCode;
            arrParam[1].Value = pCategoryCode;
            // arrCode must hold at least six codes: elements 0 to 5 fill slots 2 to 7, and fewer
            // than six throws IndexOutOfRangeException here.
            arrParam[2].Value = arrCode[0];
            arrParam[3].Value = arrCode[1];
            arrParam[4].Value = arrCode[2];
            arrParam[5].Value = arrCode[3];
            arrParam[6].Value = arrCode[4];
            arrParam[7].Value = arrCode[5];

            // Run as a non-query because the names come back through output parameters, not a
            // result set.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);

            string[] arrName = new string[arrCode.Length];
            for (int i = 0; i < arrName.Length; i++)
            {
                // Name i is read from slot 8 + i, e.g. the name for arrCode[2] from slot 10; a
                // DBNull output reads as an empty string, and the array has one entry per element
                // of arrCode.
                arrName[i] = arrParam[8 + i].Value.ToString();
            }

            return arrName;

        }
    }
}
