using System;

namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 工作单元：其中的数据库操作共用一个连接和一个事务，Complete 后在释放时提交，未 Complete 即释放则回滚
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        void Complete();
    }
}
