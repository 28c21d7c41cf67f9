/*
 * Contract the host uses on a plugin; the example and tests call Init before any data method. Each
 * data method takes a ConnectionInfo and names, not an open connection, and BasePlugin implements
 * them by opening one per call.
 */
using System.Collections.Generic;
using System.Data;

namespace MySqlViewer.Interface
{
    /// <summary>
    /// 主程序调用的插件接口
    /// </summary>
    public interface IPlugin
    {
        string PluginId { get; }
        string PluginName { get; }
        void Init();
        IPlugin CloneInstance();
        string[] SplitCodeToLineArray(string code);
        string UpdateProcedures(ConnectionInfo info, string dbName, List<ItemCode> list);
        List<string> GetDatabaseNames(ConnectionInfo info);
        List<string> GetDbItemNames(ConnectionInfo info, string dbName, ItemType type);
        ItemCode GetItemCode(ConnectionInfo info, string dbName, string name, ItemType type);
        DataTable GetTableFieldList(ConnectionInfo info, string dbName, string tableName);
        void DeleteObject(ConnectionInfo info, string dbName, string name, ItemType type);
    }
}
