/*
 * Stores and lists call-recording rows through stored procedures on the inherited connection
 * strings. Add inserts a row and returns the new id read from the fifth procedure parameter; Edit
 * sets a form code on an existing record. The two List overloads differ by argument type and by
 * database: the long overload reads from readOnlyConnString, the int overload from connString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Order
{
    public class Records : DalBase
    {

        public int Add(string pCsNo, string pdirection, string pPhoneNumber, string pRecordPath)
        {
            commandText = "ProcRecordsInsert";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pCsNo;
            parms[1].Value = pdirection;
            parms[2].Value = pPhoneNumber;
            parms[3].Value = pRecordPath;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
            // Output values are filled in only after ExecuteNonQuery returns, so parms[4] must be
            // read afterwards; a DBNull there makes Convert.ToInt32 throw.
            return Convert.ToInt32(parms[4].Value);
        }

        public void Edit(int pRecordID, long pFormCode)
        {
            commandText = "ProcRecordsUpdate";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pRecordID;
            parms[1].Value = pFormCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }

        /// <summary>
        /// 根据大单BigOrderCode获取通话记录
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public DataSet List(long pFormCode)
        {
            commandText = "ProcRecordsListByFormCode";
            // The parameter set is fetched for the same read-only string the query then runs on.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, commandText);
            parms[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, commandText, parms);
        }

        /// <summary>
        /// Overload choice follows the argument type: List(5) runs this by-user query, while
        /// List(5L) runs the by-form-code one.
        /// </summary>
        public DataSet List(int pUserID)
        {
            commandText = "ProcRecordsListByUserID";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pUserID;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms);
        }

    }
}
