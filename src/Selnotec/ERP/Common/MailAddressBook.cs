/*
 * Builds a new MailAddressEntry on each access, so changing a returned entry has no effect on
 * later reads.
 */
using System.Configuration;

namespace Selnotec.ERP.Common
{
    /// <summary>
    /// 系统邮件的收件人，地址取自配置文件的 appSettings
    /// </summary>
    public static class MailAddressBook
    {
        /// <summary>
        /// 程序异常通知的收件人(appSettings 中的 BugMailTo，未配置时为空字符串)
        /// </summary>
        public static MailAddressEntry BugMail
        {
            get
            {
                return new MailAddressEntry { MailTo = ConfigurationManager.AppSettings["BugMailTo"] ?? string.Empty };
            }
        }
    }
}
