/*
 * Provides one shared default unit-of-work definition.
 */
namespace Selnotec.Services
{
    /// <summary>
    /// 工作单元的定义
    /// </summary>
    public class UnitOfWorkDefinition
    {
        /// <summary>
        /// This instance is created once, when the type initializes. DefaultDefinition hands back
        /// this same object on every call.
        /// </summary>
        private static readonly UnitOfWorkDefinition defaultDefinition = new UnitOfWorkDefinition();

        /// <summary>
        /// 默认定义：主库连接，读已提交
        /// </summary>
        public static UnitOfWorkDefinition DefaultDefinition
        {
            get { return defaultDefinition; }
        }
    }
}
