/*
 * Lists pending redeploy plans (those with Flag 0) with product name and size. It also creates a
 * redeploy from the plans between a source and a target warehouse.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class RedeployPlan:DalBase
    {
        public DataSet GetPlans()
        {
            sql = @"select PlanID,SourceHouse,TargetHouse,r.ProductCode ProductCode,Amount,ProductName,Size 
from RedeployPlan r,Product p,Clothes c 
where r.ProductCode=c.ClothesCode and c.Productcode=p.ProductCode and r.Flag=0";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        public string InsertRedeploy(string sourceHouse, string targetHouse)
        {
            sql = "ProcRedeployInsertByPlanSub";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parms[0].Value = sourceHouse;
            parms[1].Value = targetHouse;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
            // Index 2 is an output value read after execution, and a database null turns into an
            // empty string.
            return parms[2].Value.ToString();
        }        
    }
}
