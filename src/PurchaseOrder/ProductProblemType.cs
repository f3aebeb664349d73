/*
 * Reads and maintains product problem types and the quality problems filed under them, through
 * stored procedures. Each write fetches the procedure's parameter array by name and fills it by
 * position, so every index must follow the procedure's declared parameter order. Two methods read
 * a boolean back from a trailing output parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBHelper = Microsoft.ApplicationBlocks.Data.SqlHelper;
using DBHelperParameterCache = Microsoft.ApplicationBlocks.Data.SqlHelperParameterCache;

namespace Selnotec.ERP.DAL.PurchaseOrder
{
    public class ProductProblemType:DalBase
    {
         public DataSet GetProductProblem()
         {
             sql = "ProcQualityProblemSelect";
             // The procedure takes no parameters, and the data set holds every table it selects.
             return DBHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql);
         }

         public bool AddProductProblemType(string strCodeNo, string strCodeDesc,string strCreatBy)
         {
             sql = "ProcProductProblemTypeInsert";
             SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
             parms[0].Value = strCodeNo;
             parms[1].Value = strCodeDesc;
             // The code is also sent as a number: "07" becomes 7 and a null string becomes 0. Text
             // that is not an integer throws FormatException before the procedure runs.
             parms[2].Value = Convert.ToInt32(strCodeNo);
             parms[3].Value = strCreatBy;
             DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
             // Index 4 is read after execution as the procedure's success flag.
             return Convert.ToBoolean(parms[4].Value);
         }
         public DataSet GetQualityProblemByProblemType(string problemType)
         {
             sql = "ProcQualityProblemSelectByProblemType";
             SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
             parms[0].Value = problemType ;
             return DBHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql,parms );
         }
         public void UpdateProductProblemType(string strCodeNo, string strCodeDesc, string strUpdateBy)
         {
             sql = "ProcProductProblemTypeUpdate";
             SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
             // Unlike the insert, the update sends no numeric copy of the code.
             parms[0].Value = strCodeNo;
             parms[1].Value = strCodeDesc;
             parms[2].Value = strUpdateBy;     
             DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
         }

         public void UpdateProductProblem(string problemName,int problemTypeId )
         {
             sql = "ProcQualityProductProblemTypeUpdate";
             SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
             parms[0].Value = problemName;
             // Here the problem type is passed as an int, while AddProductProblem sends its
             // category id as a string.
             parms[1].Value = problemTypeId;
             DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
         }

         public void AddProductProblem(string problemName, string categoryId)
         {
             sql = "ProcQualityProductProblemTypeInsert";
             SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
             parms[0].Value = problemName;
             parms[1].Value = categoryId;
             DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
         }
         public bool CheckQualityProblemDistinct(string problemName, string categoryId)
         {
             sql = "ProcQualityProblemDistinctCheck";
             SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
             parms[0].Value = problemName;
             parms[1].Value = categoryId;          
             // The procedure runs only for its output: index 2 comes back as the distinct-check
             // flag.
             DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
             return Convert.ToBoolean(parms[2].Value);          
         }
     
    }
}
