/*
 * Queues a system notification mail by calling the ProcMailSendInsert2 stored procedure. Every
 * parameter is filled by position, and the fixed sender text goes into three of the slots.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 系统通知邮件：写入发件队列(ProcMailSendInsert2)，由发信服务发出
    /// </summary>
    public class MailLogDAL : DalBase
    {
        /// <summary>
        /// 系统发出的邮件的发件人、发件人姓名和创建人
        /// </summary>
        private const string SYSTEM_SENDER = "系统";

        /// <summary>
        /// 把一封系统邮件加入发件队列
        /// </summary>
        /// <param name="subject">主题</param>
        /// <param name="body">正文</param>
        /// <param name="mailTo">收件人</param>
        public void SendMail(string subject, string body, string mailTo)
        {
            CmdText = "ProcMailSendInsert2";
            // The parameter set is derived from the procedure's own definition and cached. The
            // indexes below therefore follow the procedure's declared parameter order, and
            // reordering its parameters would shift every assignment.
            SqlParameter[] parameterValues = SqlHelperParameterCache.GetSpParameterSet(connString, CmdText);
            parameterValues[0].Value = 0;
            parameterValues[1].Value = SYSTEM_SENDER;
            parameterValues[2].Value = SYSTEM_SENDER;
            // A null recipient, subject or body is sent as an empty string rather than as a
            // database null.
            parameterValues[3].Value = (object)mailTo ?? string.Empty;
            parameterValues[4].Value = (object)subject ?? string.Empty;
            parameterValues[5].Value = (object)body ?? string.Empty;
            parameterValues[6].Value = string.Empty;
            parameterValues[7].Value = 0;
            parameterValues[8].Value = 0;
            parameterValues[9].Value = SYSTEM_SENDER;
            parameterValues[10].Value = string.Empty;
            parameterValues[11].Value = string.Empty;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, CmdText, parameterValues);
        }
    }
}
