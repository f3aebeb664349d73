/*
 * Writes one logistics account entry by passing the fields of an ExpressAccountInfo to the
 * ProcExpressAccountInsert stored procedure.
 */
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;
using Selnotec.ERP.Model.Financy;

namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// 物流帐
    /// </summary>
    public class ExpressAccount : DalBase
    {
        #region 添加物流帐

        /// <summary>
        /// 添加物流帐
        /// </summary>
        /// <param name="acc">物流帐</param>
        public void Insert(ExpressAccountInfo acc)
        {
            SPNAME = "ProcExpressAccountInsert";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);

            // Values go in by position, so company, form code, sum, operator and remark must
            // follow the procedure's declared parameter order.
            parameters[0].Value = acc.ExpressCompanyID;
            parameters[1].Value = acc.FormCode;
            parameters[2].Value = acc.SumMoney;
            parameters[3].Value = acc.Oper;
            parameters[4].Value = acc.Remark;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SPNAME, parameters);
        }
        #endregion
    }
}
