/*
 * Wraps four stored procedures that add, update and list property titles per category. Every call
 * names its procedure in sqlStr, inherited from DalBase, and runs against connString; the list
 * methods return whole DataSets.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product.DictData 
{
	public class DictPropTitle : DalBase
	{
		#region 增 改

		/// <summary>
		/// 新增属性名称
		/// </summary>
		/// <param name="pRootCode">类别ID</param>
		/// <param name="pCategoryCode">类别编码</param>
		/// <param name="pParaNo">属性ID</param>
		/// <param name="pPropName">属性编码</param>
		public void Add(string pRootCode , string pCategoryCode , int pParaNo , string pPropName )
		{
			sqlStr = "ProcDictPropTitleInsert" ;

			// GetSpParameterSet returns the procedure's discovered parameters in declaration
			// order, so the indexes below must follow it: root code, category code, parameter
			// number, property name. Reordering the procedure's parameters would bind values to
			// the wrong ones without an error.
			SqlParameter[] parameters=SqlHelperParameterCache.GetSpParameterSet(connString , sqlStr);
            
			parameters[0].Value = pRootCode;
			parameters[1].Value = pCategoryCode;
			parameters[2].Value = pParaNo;
			parameters[3].Value = pPropName;
			       
			SqlHelper.ExecuteNonQuery( connString , CommandType.StoredProcedure ,sqlStr,parameters);
			
		}

		/// <summary>
		/// 更改属性名称
		/// </summary>
		/// <param name="pRootCode">类别ID</param>
		/// <param name="pCategoryCode">类别编码</param>
		/// <param name="pParaNo">属性ID</param>
		/// <param name="pPropName">属性编码</param>
		public void Edit(string pRootCode , string pCategoryCode , int pParaNo , string pPropName )
		{
			sqlStr = "ProcDictPropTitleUpdate" ;

			// Uses the same positional binding as Add, so ProcDictPropTitleUpdate must declare its
			// parameters in the same order.
			SqlParameter[] parameters=SqlHelperParameterCache.GetSpParameterSet(connString , sqlStr);
            
			parameters[0].Value = pRootCode;
			parameters[1].Value = pCategoryCode;
			parameters[2].Value = pParaNo;
			parameters[3].Value = pPropName;
			       
			SqlHelper.ExecuteNonQuery( connString , CommandType.StoredProcedure ,sqlStr,parameters);
		}
  
		#endregion
		
		#region 查
		/// <summary>
		/// 列出所有类别的所有属性名称
		/// </summary>
		/// <returns>此类别的属性集合</returns>
		public DataSet ListAll()
		{
			DataSet ds;
			sqlStr = "ProcDictPropTitleSelectAll";
			// No parameters are passed; the procedure decides which rows and tables the DataSet
			// holds.
			ds = SqlHelper.ExecuteDataset( connString , CommandType.StoredProcedure ,sqlStr);
			return(ds);
            
		}
		

		/// <summary>
		/// 取得某类别的所有属性名称
		/// </summary>
		/// <param name="pRootCode">类别ID</param>
		/// <param name="pCategoryCode">类别编码</param>
		/// <returns>此类别的属性集合</returns>
		public DataSet ListByCate(string pRootCode , string pCategoryCode)
		{
			DataSet ds;
			sqlStr = "ProcDictPropTitleSelectByCate" ;

			// Only the first two positions are filled, so the procedure must declare root code
			// before category code.
			SqlParameter[] parameters=SqlHelperParameterCache.GetSpParameterSet(connString , sqlStr);
            
			parameters[0].Value = pRootCode;
			parameters[1].Value = pCategoryCode;
			       
			ds = SqlHelper.ExecuteDataset( connString , CommandType.StoredProcedure ,sqlStr,parameters);

			return(ds);
		}
		#endregion
    }
}
