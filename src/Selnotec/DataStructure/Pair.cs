/*
 * A mutable holder of two values, exposed as lower-case first and second.
 */
namespace Selnotec.DataStructure
{
    /// <summary>
    /// 一对值
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public TFirst first { get; set; }
        public TSecond second { get; set; }
    }
}
