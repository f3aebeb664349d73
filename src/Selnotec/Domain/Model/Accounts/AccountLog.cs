/*
 * Describes one deposit or withdrawal. AccountRepos writes each entry as a TransferAccountLog row,
 * sending null text fields as database nulls.
 */
namespace Selnotec.Domain.Model.Accounts
{
    /// <summary>
    /// 转账账户的一笔存取记录
    /// </summary>
    public class AccountLog
    {
        public decimal Amount { get; set; }
        public bool DepositDirection { get; set; }
        public string FormCode { get; set; }
        public string PaymentTypeId { get; set; }
        public string Remark { get; set; }
        public string InputMan { get; set; }
    }
}
