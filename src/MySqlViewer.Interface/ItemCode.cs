/*
 * Read-only name, type and SQL script of one object, produced by GetItemCode and passed in lists
 * to UpdateProcedures to copy objects.
 */
namespace MySqlViewer.Interface
{
    /// <summary>
    /// 一个数据库对象的代码
    /// </summary>
    public sealed class ItemCode
    {
        public ItemCode(string name, ItemType type, string sqlScript)
        {
            Name = name;
            Type = type;
            SqlScript = sqlScript;
        }

        public string Name { get; private set; }
        public ItemType Type { get; private set; }
        public string SqlScript { get; private set; }
    }
}
