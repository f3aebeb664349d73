/*
 * Maintains the product lines that belong to a suit code through stored procedures on connString
 * with positional parameters. Lines can be added, removed one product at a time or all together,
 * listed, and have their amount changed. Every line is identified by the pair of suit code and
 * product code, except in the clear and list calls, which take the suit code alone.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Product
{
    public class SuitProduct : DalBase
    {
        public void Add(string pSuitCode, string pProductCode, string pProductName, string pUnit, int pAmount, decimal pOrgPrice, decimal pNewPrice)
        {
            commandText = "ProcSuitProductInsert";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pSuitCode;
            parms[1].Value = pProductCode;
            parms[2].Value = pProductName;
            parms[3].Value = pUnit;
            parms[4].Value = pAmount;
            parms[5].Value = pOrgPrice;
            // Only the new price is rounded; AwayFromZero turns 12.345 into 12.35 and -1.005 into
            // -1.01, where the default banker's rounding would give 12.34 and -1.00. The original
            // price is passed unrounded.
            parms[6].Value = Math.Round(pNewPrice, 2, MidpointRounding.AwayFromZero);
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }

        /// <summary>
        /// Removes one product from the suit; the one-argument overload below clears every line
        /// through a different procedure.
        /// </summary>
        public void Delete(string pSuitCode, string pProductCode)
        {
            commandText = "ProcSuitProductDelete";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pSuitCode;
            parms[1].Value = pProductCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }

        public void Delete(string pSuitCode)
        {
            commandText = "ProcSuitProductClear";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pSuitCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }

        public DataSet ListBySuitCode(string pSuitCode)
        {
            commandText = "ProcSuitProductSelectItems";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pSuitCode;
            // The DataSet is returned exactly as the procedure produced it.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms);
        }

        public void EditAmount(string pSuitCode, string pProductCode, int pAmount)
        {
            // Only the amount is changed; prices and names set by Add stay as they are.
            commandText = "ProcSuitProductUpdateAmount";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = pSuitCode;
            parms[1].Value = pProductCode;
            parms[2].Value = pAmount;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, commandText, parms);
        }
    }
}
