/*
 * Reads quality-inspection approval data and records an approval decision, each through its own
 * stored procedure on connString. The readers return whole DataSets: a list of inspections, then
 * the details and the problems for one inspection id. UpdateQualityCheckReport writes the
 * inspection, the suggestion and the approver in a single call.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.PurchaseOrder
{
    public class QualityInspectionApprove : DalBase
    {
        #region 方法

        #region 获取商品检验审核

        public DataSet GetQualityInspection()
        {
            d = "ProcQualityInspectiontApproveSelect";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d);
        }

        public DataSet GetQualityInspectionDetails(int iInspectionId)
        {
            d = "ProcQualityInspectionDetailsApproveSelect";
            // Parameters come from the Application Block's cache, which discovers them from the
            // procedure itself, so position 0 must be the inspection id in the procedure's
            // declared order.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            parameters[0].Value = iInspectionId;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, parameters);
        }

        public DataSet GetQualityInspectionProblems(int iInspectionId)
        {
            d = "ProcQualityInspectionProblemApproveSelect";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            parameters[0].Value = iInspectionId;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, parameters);
        }

        public void UpdateQualityCheckReport(int inspectionId, int suggestionsId, string approver)
        {
            d = "ProcQualityInspectionApprove";

            // Indices 0 to 2 follow the procedure's declared parameter order; reordering its
            // parameters would send these values to the wrong slots.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            parameters[0].Value = inspectionId;
            parameters[1].Value = suggestionsId;
            parameters[2].Value = approver;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, parameters);
        }

        #endregion

        #endregion

    }
}
