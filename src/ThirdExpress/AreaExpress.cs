/*
 * Inserts and reads the limit time stored for each pair of area and express company in
 * AreaExpress, using a fresh connection from connString for each call.
 */
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;

namespace Selnotec.ERP.DAL.ThirdExpress
{
    public class AreaExpress : DalBase
    {
        public void Add(string pAreaID, int pExpressCompanyID, int pLimitTime)
        {
            sSqlString = "ProcAreaExpressInsert";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            Param[0].Value = pAreaID;
            Param[1].Value = pExpressCompanyID;
            Param[2].Value = pLimitTime;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        public SqlDataReader View(string pAreaID, int pExpressCompanyID)
        {
            // The company id is an int placed directly into the text, while the area id is bound
            // as a parameter. A null area id is sent as an empty string.
            sSqlString = "Select LimitTime From AreaExpress where areaid=@AreaID and ExpressCompanyID=" + pExpressCompanyID;
            SqlParameter[] Param = new SqlParameter[] { new SqlParameter("@AreaID", (object)pAreaID ?? string.Empty) };

            // The reader owns its connection, so callers must close it.
            return SqlHelper.ExecuteReader(connString, CommandType.Text, sSqlString, Param);
        }
    }
}
