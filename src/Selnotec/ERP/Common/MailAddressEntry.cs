/*
 * A plain holder filled by MailAddressBook; MailTo may be empty.
 */
namespace Selnotec.ERP.Common
{
    /// <summary>
    /// 通讯录中的一项：收件人地址
    /// </summary>
    public class MailAddressEntry
    {
        public string MailTo { get; set; }
    }
}
