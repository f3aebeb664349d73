/*
 * Keeps a user's balance in memory. Deposit and Withdraw change only Balance. Logs starts empty on
 * every instance, including one loaded by AccountRepos, so it holds only entries added to the list
 * since construction.
 */
using System.Collections.Generic;

namespace Selnotec.Domain.Model.Accounts
{
    /// <summary>
    /// 用户的转账账户：余额和本次新增的存取记录
    /// </summary>
    public class TransferAccount
    {
        public TransferAccount(string userId, decimal balance)
        {
            UserId = userId;
            Balance = balance;
            Logs = new List<AccountLog>();
        }

        public string UserId { get; private set; }
        public decimal Balance { get; private set; }
        public IList<AccountLog> Logs { get; private set; }

        public void Deposit(decimal amount)
        {
            Balance += amount;
        }

        public void Withdraw(decimal amount)
        {
            Balance -= amount;
        }
    }
}
