/*
 * Wraps the recipient (addressee) stored procedures: insert, delete, update, a delivery-info log
 * insert, and two reads. Every method follows the same sequence. It sets the inherited procName,
 * fetches that procedure's parameter set for connString from SqlHelperParameterCache, fills it by
 * position, then executes through SqlHelper on a connection the helper opens from connString.
 * Writes that produce a value read it back from an output parameter after execution. Reads hand
 * back an open SqlDataReader that the caller must close.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
namespace Selnotec.ERP.DAL.Customer
{
    public class Addressee : DalBase
    {
        /// <summary>
        /// 添加新的收件人信息
        /// </summary>
        /// <param name="pUserID"></param>
        /// <param name="pAddressee"></param>
        /// <param name="pCity"></param>
        /// <param name="pProvince"></param>
        /// <param name="pAddress"></param>
        /// <param name="pPostalcode"></param>
        /// <param name="pPhone"></param>
        /// <param name="pMobilePhone"></param>
        /// <param name="pEmail"></param>
        /// <param name="pIM"></param>
        /// <param name="pArea"></param>
        /// <returns></returns>
        public int Add(int pUserID, string pAddressee, string pCity, string pProvince, string pAddress,
            string pPostalcode, string pPhone, string pMobilePhone, string pEmail, string pIM, string pArea)
        {
            procName = "ProcAddresseeInsert";
            // The array positions follow the procedure's declared parameter order, so the indexes
            // below must change if the procedure's parameter list is reordered or extended.
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            prams[0].Value = pUserID;
            prams[1].Value = pAddressee;
            prams[2].Value = pCity;
            prams[3].Value = pProvince;
            prams[4].Value = pAddress;
            prams[5].Value = pPostalcode;
            prams[6].Value = pPhone;
            prams[7].Value = pMobilePhone;
            prams[8].Value = pEmail;
            prams[9].Value = pIM;
            prams[10].Value = pArea;
            // The procedure fills the twelfth parameter as an output during this call; the
            // affected-row count returned here is discarded.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procName, prams);
            // Read only after execution. Convert.ToInt32 throws InvalidCastException if the output
            // is DBNull, so the procedure has to set it on every path.
            return Convert.ToInt32(prams[11].Value);
        }

        /// <summary>
        /// 删除一个已有的常用收件人
        /// </summary>
        /// <param name="pAddresseeID"></param>
        public void Delete(int pAddresseeID)
        {
            procName = "ProcAddresseeDelete";
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            // The affected-row count is discarded, so the caller cannot tell from this method
            // whether the ID matched a row.
            prams[0].Value = pAddresseeID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procName, prams);
        }

        /// <summary>
        /// 编辑修改一个已有的收件人信息
        /// </summary>
        /// <param name="pAddresseeID"></param>
        /// <param name="pUserID"></param>
        /// <param name="pAddressee"></param>
        /// <param name="pCity"></param>
        /// <param name="pProvince"></param>
        /// <param name="pAddress"></param>
        /// <param name="pPostalcode"></param>
        /// <param name="pPhone"></param>
        /// <param name="pMobilePhone"></param>
        /// <param name="pEmail"></param>
        /// <param name="pIM"></param>
        /// <param name="pArea"></param>
        public void Edit(int pAddresseeID, int pUserID, string pAddressee, string pCity, string pProvince, string pAddress,
            string pPostalcode, string pPhone, string pMobilePhone, string pEmail, string pIM, string pArea)
        {
            procName = "ProcAddresseeUpdate";
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            // Unlike Add, the recipient ID comes first and every later field shifts one position,
            // so pUserID is at index 1 and pArea at index 11; no output is read back.
            prams[0].Value = pAddresseeID;
            prams[1].Value = pUserID;
            prams[2].Value = pAddressee;
            prams[3].Value = pCity;
            prams[4].Value = pProvince;
            prams[5].Value = pAddress;
            prams[6].Value = pPostalcode;
            prams[7].Value = pPhone;
            prams[8].Value = pMobilePhone;
            prams[9].Value = pEmail;
            prams[10].Value = pIM;
            prams[11].Value = pArea;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procName, prams);
        }

        /// <summary>
        /// 插入送货信息操作关联表
        /// </summary>
        /// <param name="infoID">送货信息表ID</param>
        /// <param name="infoType">更新操作类型：3修改了上次收货时间；4修改了送货信息</param>
        /// <returns></returns>
        public int InsertDeliverInfoLog(int infoID, string infoType)
        {
            procName = "ProcDeliverInfoLogInsert";
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            prams[0].Value = infoID;
            prams[1].Value = infoType;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procName, prams);
            // The third parameter is an output read back after execution; a DBNull there makes
            // Convert.ToInt32 throw.
            return Convert.ToInt32(prams[2].Value);
        }

        /// <summary>
        /// 获取一个收件人的详细信息
        /// </summary>
        /// <param name="pAddresseeID"></param>
        /// <returns></returns>
        public SqlDataReader View(int pAddresseeID)
        {
            procName = "ProcAddresseeView";
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            prams[0].Value = pAddresseeID;
            // The reader keeps the helper's connection open, so the caller must close or dispose
            // it to release that connection.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, procName, prams);
        }

        /// <summary>
        /// 根据用户编号列出收件信息
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public SqlDataReader ListByUserID(int pUserID)
        {
            procName = "ProcAddresseeSelectByUserID";
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            prams[0].Value = pUserID;
            // Same contract as View: the caller must close the returned reader to release its
            // connection.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, procName, prams);
        }

    }
}
