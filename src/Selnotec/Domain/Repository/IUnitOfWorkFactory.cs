/*
 * Turns a UnitOfWorkDefinition into a unit of work that the caller must dispose.
 */
using Selnotec.Services;

namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 按定义开启工作单元
    /// </summary>
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork GetInstance(UnitOfWorkDefinition definition);
    }
}
