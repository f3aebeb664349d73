/*
 * Saves and reads the mail server settings: AddMailSetting passes the servers, account, sender and
 * mail count to an insert procedure by position, and GetMailSetting returns every row of the
 * MailSetting table.
 */
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Mail
{
    public class MailSettingDAL : DalBase
    {
        public MailSettingDAL()
        {
        }


        /// <summary>
        /// 新增邮件设置
        /// </summary>
        /// <param name="Pop3Server">接收服务器</param>
        /// <param name="SmtpServer">发送服务器</param>
        /// <param name="UserCode">用户名</param>
        /// <param name="Password">密码</param>
        /// <param name="MailFrom">发件人</param>
        /// <param name="MailFromName">发件人姓名</param>
        public void AddMailSetting(string Pop3Server, string SmtpServer, string UserCode, string Password, string MailFrom, string MailFromName, string MailCount)
        {
            strProcName = "ProcMailSettingInsert";
            // Slots follow the procedure's declared parameter order; MailCount is passed as a
            // string in slot 6.
            SqlParameter[] arrParam = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);
            arrParam[0].Value = Pop3Server;
            arrParam[1].Value = SmtpServer;
            arrParam[2].Value = UserCode;
            arrParam[3].Value = Password;
            arrParam[4].Value = MailFrom;
            arrParam[5].Value = MailFromName;
            arrParam[6].Value = MailCount;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, arrParam);
        }

        /// <summary>
        /// 获得邮件设置参数
        /// </summary>
        public DataTable GetMailSetting()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * from MailSetting");

            // Returns all rows with no filter, so a caller wanting one setting must pick it; an
            // empty table means nothing is stored.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString()).Tables[0];
        }

    }
}
