/*
 * Records which logistics companies are linked to each area, with one stored procedure per
 * operation: add or remove a single area and company pair, remove every pair for one area or for
 * one company, and list an area's companies in two variants. Each method sets the inherited
 * strProcName, gets that procedure's parameter set from SqlHelperParameterCache, fills the slots
 * by position and runs it against connString. Only Add reads anything back from its parameters.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 区域必须有物流公司 Data Access
    /// </summary>
    public class AreaTransferData : DalBase
    {
    
        /// <summary>
        /// 添加一条记录，地域对应推荐物流
        /// </summary>
        /// <param name="pAreaID">地域编号</param>
        /// <param name="pTransferID">物流编号</param>
        public bool Add(string pAreaID,string pTransferID)
        {
            strProcName = "ProcAreaTransferInsert";
            // The cache returns parameters in the procedure's declared order, so the numeric slots
            // below depend on that order; reordering the procedure's parameters shifts every
            // value.
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pAreaID;
            arrParam[1].Value = pTransferID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);

            // Slot 2 is filled by the procedure during execution and read back as the result; it
            // must be set, since Convert.ToBoolean cannot convert a DBNull.
            return Convert.ToBoolean(arrParam[2].Value);
        }

        /// <summary>
        /// 删除一条记录，地域对应物流
        /// </summary>
        /// <param name="pAreaID"></param>
        /// <param name="pTransferID"></param>
        public void Delete(string pAreaID, string pTransferID)
        {
            strProcName = "ProcAreaTransferDelete";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pAreaID;
            arrParam[1].Value = pTransferID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);

        }

        /// <summary>
        /// 根据地域编号，删除此地域对应的物流
        /// </summary>
        /// <param name="pAreaID"></param>
        public void DelByAreaID(string pAreaID)
        {
            // Removes every link for the area in one call, whatever company it points to, unlike
            // Delete which needs both IDs.
            strProcName = "ProcAreaTransferDeleteByAreaID";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pAreaID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);

        }

        /// <summary>
        /// 根据物流编号删除对应的地域
        /// </summary>
        /// <param name="pTransferID"></param>
        public void DelByTransferID(string pTransferID)
        {
            // Counterpart of DelByAreaID keyed on the company: it clears that company from every
            // area it is linked to.
            strProcName = "ProcAreaTransferDeleteByTransferID";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pTransferID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);

        }

        /// <summary>
        /// 列出指定地域的物流公司
        /// </summary>
        /// <param name="pAreaID"></param>
        public DataSet ListByAreaID(string pAreaID)
        {
            strProcName = "ProcAreaTransferSelectByAreaID";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pAreaID;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProcName, arrParam);
        }

        /// <summary>
        /// 列出指定地域的物流公司（新版，只提取物流下有网点列表的物流公司
        /// </summary>
        /// <param name="pAreaID"></param>
        /// <returns></returns>
        public DataSet ListByAreaIDNew(string pAreaID)
        {
            // Same single-parameter call shape as ListByAreaID; only the procedure name differs,
            // so which rows come back is decided in the database.
            strProcName = "ProcAreaTransferSelectByAreaIDNew";
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = pAreaID;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProcName, arrParam);
        }
    
    

    }
}
