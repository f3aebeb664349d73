/*
 * Reads quality-inspection data through stored procedures on connString and returns DataSets or
 * DataTables. One method forwards a condition string to a procedure, one looks up by inspection
 * id, and one checks approval and returns a SuggestionsId or null. The export method returns
 * either a single table or detail rows followed by a summary row, and the last method lists
 * problem ids and names.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.PurchaseOrder
{
    public class QualityInspectionQuery : DalBase
    {
        public DataSet GetQualityInspectionByCondtion(string sqlCondition)
        {
            commandText = "ProcQualityInspectionSelectByConditon";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            // The condition string is passed as a single parameter value; the method does not
            // inspect or alter it.
            parms[0].Value = sqlCondition;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms);
        }

        public DataSet GetQualityInspectionByInspectionId(int inspectionId)
        {
            commandText = "ProcQualityInspectionSelectByInspectionId";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = inspectionId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms);
        }

        public string CheckQualityInspectionApproved(int inspectionId)
        {
            commandText = "ProcQualityInspectionApprovedCheck";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = inspectionId;
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms).Tables[0];
            string suggestionsId = null;
            // With no row the result is null; a row whose SuggestionsId is DBNull gives "", so
            // callers can tell no row from an empty id.
            if (dt.Rows.Count > 0)
            {
                suggestionsId = dt.Rows[0]["SuggestionsId"].ToString();
            }
            return suggestionsId;
        }

        /// <summary>
        /// In non-serial mode only condition[0] is used; in serial mode the list needs at least
        /// three entries, or the indexer throws.
        /// </summary>
        public DataTable GetQualityInspectionDetailsForExport(IList<string> condition,bool exportBySerial)
        {
            DataTable dt;
            if (!exportBySerial)
            {
                commandText = "ProcQualityInspectionSelectForExport";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
                parms[0].Value = condition[0];
                dt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms).Tables[0];
            }
            else
            {
                commandText = "ProcQualityInspectionSelectShowProblemsForExport";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
                parms[0].Value = condition[0];
                parms[1].Value = condition[1];
                parms[2].Value = condition[2];
                dt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms).Tables[0];
                // commandText is switched before the second parameter lookup, so the cache returns
                // the sum procedure's parameters.
                commandText = "ProcQualityInspectionShowProblemsSumForExport";
                SqlParameter[] tparms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
                tparms[0].Value = condition[0];
                tparms[1].Value = condition[1];
                tparms[2].Value = condition[2];
                DataTable sumDt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, tparms).Tables[0];
                if (sumDt.Rows.Count > 0)
                {
                    DataRow dr = sumDt.Rows[0];
                    // ImportRow appends the summary row after the detail rows, copying its values
                    // into columns of the same name; with no summary row the table is returned
                    // unchanged.
                    dt.ImportRow(dr);
                }

            }
            return dt;
        }

        public DataTable GetQualityInspectionProblemIdName()
        {
            this.commandText = "ProcQualityInspectionProblemIdNameSelect";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.commandText);
            // Only the first table of the result is returned.
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.commandText).Tables[0];
        }
    }
}
