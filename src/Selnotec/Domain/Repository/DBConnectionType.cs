/*
 * Declaration order gives OdsConn 0, WmsConn 1 and CrmConn 2 as underlying values.
 */
namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 逻辑数据库：主站、仓储、会员
    /// </summary>
    public enum DBConnectionType
    {
        OdsConn,
        WmsConn,
        CrmConn
    }
}
