/*
 * Calls stored procedures for user logins and password changes on base.connString. Each method
 * first sets the shared base.CmdText to the procedure name, so that field holds the last procedure
 * run. Login results come back as whole DataSets for the caller to inspect.
 */
namespace Selnotec.ERP.DAL.DMS
{
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    public class login : DalBase
    {
        public bool UserChangePassword(string userID, int expressCompanyID, string oldPassword, string newPassowrd, string oper, string ip, int type)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcDMSUserPasswordChangeEx";
            // The parameters come from the procedure's own declaration and are cached, so slots
            // 0–7 follow its parameter order. Reordering the procedure's parameters would silently
            // shift these values.
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = userID;
            parameterValues[1].Value = expressCompanyID;
            parameterValues[2].Value = oldPassword;
            parameterValues[3].Value = newPassowrd;
            parameterValues[4].Value = oper;
            parameterValues[5].Value = ip;
            parameterValues[6].Value = type;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
            // Slot 7 is read only after execution, so it must be an output that the procedure
            // sets. A NULL there makes Convert.ToBoolean throw.
            return Convert.ToBoolean(parameterValues[7].Value);
        }

        public DataSet SubUserCheckOut(string userName, string password, string loginIp, string operation)
        {
            base.CmdText = "ProcDMSSubStationUserLogin";
            // These parameters are built by name rather than derived, so they bind to the
            // procedure's parameters by name. This variant takes no type argument.
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@UserID", SqlDbType.VarChar), new SqlParameter("@UserPassword", SqlDbType.VarChar), new SqlParameter("@Ip", SqlDbType.VarChar), new SqlParameter("@Operation", SqlDbType.VarChar) };
            commandParameters[0].Value = userName;
            commandParameters[1].Value = password;
            commandParameters[2].Value = loginIp;
            commandParameters[3].Value = operation;
            return SqlHelper.ExecuteDataset(base.connString, CommandType.StoredProcedure, base.CmdText, commandParameters);
        }

        public DataSet UserCheckOut(string userName, string password, string loginIp, string operation, int type)
        {
            base.CmdText = "ProcDMSUserLoginEx";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@UserID", SqlDbType.VarChar), new SqlParameter("@UserPassword", SqlDbType.VarChar), new SqlParameter("@Ip", SqlDbType.VarChar), new SqlParameter("@Operation", SqlDbType.VarChar), new SqlParameter("@type", SqlDbType.VarChar) };
            commandParameters[0].Value = userName;
            commandParameters[1].Value = password;
            commandParameters[2].Value = loginIp;
            commandParameters[3].Value = operation;
            // The int type goes into a VarChar parameter, so the procedure receives its text form;
            // for example, 2 arrives as '2'.
            commandParameters[4].Value = type;
            return SqlHelper.ExecuteDataset(base.connString, CommandType.StoredProcedure, base.CmdText, commandParameters);
        }
    }
}
