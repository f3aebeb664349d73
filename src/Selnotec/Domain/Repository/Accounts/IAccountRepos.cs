using Selnotec.Domain.Model.Accounts;

namespace Selnotec.Domain.Repository.Accounts
{
    /// <summary>
    /// 转账账户的存取
    /// </summary>
    public interface IAccountRepos
    {
        /// <summary>
        /// 按用户取账户，没有时为 null
        /// </summary>
        T GetByUserId<T>(string userId) where T : TransferAccount;

        /// <summary>
        /// 保存账户余额（没有则新建），并写入账户上的存取记录
        /// </summary>
        void SaveOrCreate(TransferAccount account);
    }
}
