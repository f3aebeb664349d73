/*
 * Manages the phone log type tree through stored procedures whose parameters are derived from each
 * procedure and filled by position, so slot numbers follow the procedure's declared order. Values
 * that procedures return through outputs are read from the slot after the inputs once the call
 * finishes: an int from Add and a flag from Del. ListValid alone uses inline SQL, listing only
 * unexpired types with their parent links.
 */
namespace Selnotec.ERP.DAL.Order.AfterSales
{
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    public class PhoneLogType : DalBase
    {
        public int Add(string pTypeName, string pDesp, int parentID)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcPhoneLogTypeInsert";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = pTypeName;
            parameterValues[1].Value = pDesp;
            parameterValues[2].Value = parentID;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
            // Slot 3 is the output that the procedure fills, returned as an int. A NULL there
            // makes Convert.ToInt32 throw.
            return Convert.ToInt32(parameterValues[3].Value);
        }

        public void Edit(int pTypeID, string pTypeName, bool expire)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcPhoneLogTypeUpdate";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = pTypeID;
            parameterValues[1].Value = pTypeName;
            // One call changes both the name and the expiry flag, while EditDesp and Rename each
            // change a single field.
            parameterValues[2].Value = expire;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public void EditDesp(int pTypeID, string pDesp)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcPhoneLogTypeUpdateDesp";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = pTypeID;
            parameterValues[1].Value = pDesp;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public string GetDesp(int pTypeID)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcPhoneLogTypeGetDesp";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = pTypeID;
            // ExecuteScalar returns null when the procedure yields no row, and calling ToString on
            // that throws. A NULL value comes back as DBNull and becomes an empty string.
            return SqlHelper.ExecuteScalar(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues).ToString();
        }

        public bool Del(int pTypeID)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcPhoneLogTypeDelete";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = pTypeID;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
            // Slot 1 is the procedure's output flag, so the result is whatever the procedure
            // reports. A NULL there makes Convert.ToBoolean throw.
            return Convert.ToBoolean(parameterValues[1].Value);
        }

        public DataSet ListAll()
        {
            base.CmdText = "[ProcPhoneLogTypeSelectAll]";
            // Lists all types, expired ones included, unlike ListValid.
            return SqlHelper.ExecuteDataset(base.connString, CommandType.StoredProcedure, base.CmdText);
        }

        public DataSet ListValid()
        {
            // IsExpire=0 keeps only unexpired types; the embedded line break is just whitespace
            // inside the SQL.
            base.CmdText = "SELECT TypeID,TypeName,ParentID\r\nFROM PhoneLogType where IsExpire=0";
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, base.CmdText);
        }

        public void Rename(int pTypeID, string pTypeName)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcPhoneLogTypeRename";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = pTypeID;
            parameterValues[1].Value = pTypeName;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public DataSet Search(string name)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "[ProcPhoneLogTypeSelectByTypeName]";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            // The name goes to the procedure unchanged, so the procedure decides whether matching
            // is exact or partial.
            parameterValues[0].Value = name;
            return SqlHelper.ExecuteDataset(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public SqlDataReader View(int pTypeID)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcPhoneLogTypeView";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = pTypeID;
            // The returned reader keeps a connection open, so the caller must close it to release
            // that connection.
            return SqlHelper.ExecuteReader(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public void UpdateParent(int typeID, int parentID)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "[ProcPhoneLogTypeUpdateParentID]";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = typeID;
            parameterValues[1].Value = parentID;
            // Slot 0 takes the type and slot 1 its new parent, in the same order as the method's
            // arguments.
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }
    }
}
