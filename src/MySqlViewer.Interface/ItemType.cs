namespace MySqlViewer.Interface
{
    /// <summary>
    /// 数据库对象类型，名称即 SQL 中的关键字
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Numeric text parses by position: "0" is Table and "3" is Function.
        /// </summary>
        Table,
        View,
        Procedure,
        Function
    }
}
