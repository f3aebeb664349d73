/*
 * Reads the setting through ConfigurationManager on each call and never returns null, so callers
 * must test for an empty string rather than for null.
 */
using System.Configuration;

namespace Selnotec.PMethod.Sql
{
    /// <summary>
    /// 网站库的连接字符串，取自配置的 WebConnStringTest；没有配置时为空串
    /// </summary>
    public class SqlConn
    {
        public string getStringConnention()
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["WebConnStringTest"];
            return setting == null ? string.Empty : setting.ConnectionString;
        }
    }
}
