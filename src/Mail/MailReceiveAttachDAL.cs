/*
 * Stores, lists and deletes the attachment records of received mail. Insert and delete use stored
 * procedures whose parameter lists are discovered and cached by SqlHelperParameterCache and then
 * filled by position. The list query is inline SQL with a named parameter. All three methods open
 * their own connection from connString.
 */
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;

namespace Selnotec.ERP.DAL.Mail
{
    public class MailReceiveAttachDAL : DalBase
    {
        /// <summary>
        /// 向附件表中添加数据
        /// </summary>
        /// <param name="FileID"></param>
        /// <param name="MailID"></param>
        /// <param name="FileSavedName"></param>
        /// <param name="FileName"></param>
        /// <param name="FileDirectory"></param>
        /// <param name="FileExt"></param>
        /// <param name="UserCode"></param>
        /// <returns></returns>
        public string AddMailReceiveAttachmentInsert(int FileID, int MailID, string FileSavedName, string FileName, string FileDirectory, string FileExt,string UserCode)
        {
            sSqlString = "ProcMailReceiveAttachmentInsert";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            // Positions follow the procedure's declared parameter order, so adding or reordering a
            // parameter in the procedure shifts every index below.
            Param[0].Value = FileID;
            Param[1].Value = MailID;
            Param[2].Value = FileSavedName;
            Param[3].Value = FileName;
            Param[4].Value = FileDirectory;
            Param[5].Value = FileExt;
            Param[6].Value = UserCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);
            // Returns the first parameter's value after execution as a string. That is the
            // procedure's output if the parameter is declared OUTPUT, and otherwise just the
            // FileID passed in.
            return Param[0].Value.ToString();
        }

        /// <summary>
        /// 查询附件列表
        /// </summary>
        /// <param name="MailID">邮件id</param>
        /// <returns></returns>
        public DataTable GetMailAttachmentList(string MailID)
        {
            StringBuilder strbul = new StringBuilder();
            strbul.Append("select * from MailReceiveAttachment where MailID=@MailID");
            SqlParameter[] param = new SqlParameter[]{
            new SqlParameter("@MailID",SqlDbType.VarChar,100)
            };
            // Only the first table is returned. A MailID with no attachments gives an empty table,
            // not null.
            param[0].Value = MailID;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strbul.ToString(), param).Tables[0];
        }


        /// <summary>
        /// 删除附件内容
        /// </summary>
        /// <param name="FileID">附件id</param>
        public void  DeleteMailAttachmentList(int FileID)
        {
            sSqlString = "ProcMailReceiveAttachmentDelete";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            // Only the file id is sent, so the procedure alone decides which rows it removes.
            Param[0].Value = FileID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

    }
}
