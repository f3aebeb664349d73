/*
 * Holds an Id and Name pair. The parameterless constructor leaves Id at 0 and Name null.
 */
namespace Selnotec.ERP.Model
{
    /// <summary>
    /// 字典项：编号和名称
    /// </summary>
    public class DictInfo
    {
        public DictInfo()
        {
        }

        public DictInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
