/*
 * Maintains the mail template category tree. Add and Delete call stored procedures with derived,
 * positional parameters and return the integer output placed after the inputs. Listing, searching,
 * renaming and moving use inline SQL, and ListAll and Search skip rows flagged IsDelete.
 */
namespace Selnotec.ERP.DAL.Mail
{
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    public class MailTemplateTypeDAL : DalBase
    {
        public int Add(string typeName, string description, int parentID)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcMailTemplateTypeInsert";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = typeName;
            parameterValues[1].Value = description;
            parameterValues[2].Value = parentID;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
            // Slot 3 holds the procedure's output, which is read after execution and returned as
            // an integer.
            return Convert.ToInt32(parameterValues[3].Value);
        }

        public int Delete(int typeID)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcMailTemplateDel";
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = typeID;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
            // Slot 1 is the output slot, and the meaning of its integer is decided by the
            // procedure.
            return Convert.ToInt32(parameterValues[1].Value);
        }

        public DataTable ListAll()
        {
            base.CmdText = "SELECT CategoryID,CategoryName,ParentID,Desp FROM MailTemplateType where IsDelete=0";
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, base.CmdText).Tables[0];
        }

        public void Rename(int typeID, string name)
        {
            base.CmdText = "update MailTemplateType set CategoryName=@CategoryName where CategoryID={0}";
            // typeID is an int, so only digits are formatted into the text. The name travels as a
            // parameter with apostrophes removed, so it's is stored as its.
            base.CmdText = string.Format(base.CmdText, typeID);
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.Text, base.CmdText, new SqlParameter("@CategoryName", name.Replace("'", "")));
        }

        public DataTable Search(string keyword)
        {
            // The server wraps the keyword in % for a substring match. Apostrophes are stripped
            // first, and a null keyword throws on Replace.
            base.CmdText = "SELECT  CategoryID,CategoryName,Desp FROM MailTemplateType WHERE IsDelete=0 AND CategoryName like '%' + @Keyword + '%'";
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, base.CmdText, new SqlParameter("@Keyword", keyword.Replace("'", ""))).Tables[0];
        }

        public void UpdateParentID(int cateID, int parentID)
        {
            base.CmdText = "update MailTemplateType set ParentID={0} where CategoryID={1}";
            // Both ints are formatted straight into the statement; for example, 5 and 9 give
            // ParentID=5 where CategoryID=9.
            base.CmdText = string.Format(base.CmdText, parentID, cateID);
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.Text, base.CmdText);
        }
    }
}
