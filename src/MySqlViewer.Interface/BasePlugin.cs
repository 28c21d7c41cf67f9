/*
 * Base for database plugins: each public method builds a connection string from a ConnectionInfo,
 * opens a FishDbContext named by PluginId, passes it to one abstract method the subclass
 * implements, and disposes the context when that method returns. Every call opens its own
 * connection, so no connection state is kept between calls. The subclass supplies the
 * database-specific queries, the delete script, line splitting and UpdateProcedures, which
 * receives a ConnectionInfo and gets no context from this class.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using FishWebLib;

namespace MySqlViewer.Interface
{
    /// <summary>
    /// 插件基类：打开数据库连接，再交给子类实现的方法
    /// </summary>
    public abstract class BasePlugin : IPlugin
    {
        #region "子类实现的成员"

        /// <summary>
        /// Also the first FishDbContext argument in every method below.
        /// </summary>
        public abstract string PluginId { get; }
        public abstract string PluginName { get; }
        public abstract void Init();
        public abstract IPlugin CloneInstance();
        public abstract string[] SplitCodeToLineArray(string code);
        public abstract string UpdateProcedures(ConnectionInfo info, string dbName, List<ItemCode> list);

        protected abstract List<string> GetDatabaseNames(FishDbContext db);
        protected abstract List<string> GetDbProcedureNames(FishDbContext db);
        protected abstract List<string> GetDbFunctionNames(FishDbContext db);
        protected abstract List<string> GetDbTableNames(FishDbContext db);
        protected abstract List<string> GetDbViewNames(FishDbContext db);
        protected abstract ItemCode GetProcedureItem(FishDbContext db, string name);
        protected abstract ItemCode GetFunctionItem(FishDbContext db, string name);
        protected abstract ItemCode GetViewItem(FishDbContext db, string name);
        protected abstract ItemCode GetTableItem(FishDbContext db, string name);
        protected abstract DataTable GetTableFieldList(FishDbContext db, string tableName);
        /// <summary>
        /// Returns SQL text only; DeleteObject opens the connection and runs it.
        /// </summary>
        protected abstract string GetDeleteObjectScript(string name, ItemType type);

        #endregion

        /// <summary>
        /// 获取连接字符串，dbName 为 null 时不指定数据库
        /// </summary>
        /// <param name="info"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        protected string GetDbConnectionString(ConnectionInfo info, string dbName)
        {
            // DbConnectionStringBuilder quotes values that contain a separator, so a database
            // named mvtest;b becomes database="mvtest;b" instead of splitting the string.
            return new DbConnectionStringBuilder { { "server", info.ServerIP }, { "user id", info.UserName }, { "password", info.Password }, { "database", dbName } }.ConnectionString;
        }

        #region "主程序调用的方法"

        /// <summary>
        /// 获取数据库列表
        /// </summary>
        public List<string> GetDatabaseNames(ConnectionInfo info)
        {
            // Passes null, so the connection selects no database; the returned list is complete
            // before the using block closes the connection.
            using (FishDbContext db = new FishDbContext(PluginId, GetDbConnectionString(info, null), false)) {
                return GetDatabaseNames(db);
            }
        }

        /// <summary>
        /// 获取一个数据库中某类对象的名称列表
        /// </summary>
        public List<string> GetDbItemNames(ConnectionInfo info, string dbName, ItemType type)
        {
            // Any type other than Table, View or Procedure falls through to the function query;
            // GetItemCode dispatches the same way.
            using (FishDbContext db = new FishDbContext(PluginId, GetDbConnectionString(info, dbName), false)) {
                if (type == ItemType.Table)
                    return GetDbTableNames(db);
                if (type == ItemType.View)
                    return GetDbViewNames(db);
                if (type == ItemType.Procedure)
                    return GetDbProcedureNames(db);
                return GetDbFunctionNames(db);
            }
        }

        /// <summary>
        /// 获取对象的代码项
        /// </summary>
        public ItemCode GetItemCode(ConnectionInfo info, string dbName, string name, ItemType type)
        {
            // Errors from the subclass, such as an unknown name, propagate after the context is
            // disposed.
            using (FishDbContext db = new FishDbContext(PluginId, GetDbConnectionString(info, dbName), false)) {
                if (type == ItemType.Table)
                    return GetTableItem(db, name);
                if (type == ItemType.View)
                    return GetViewItem(db, name);
                if (type == ItemType.Procedure)
                    return GetProcedureItem(db, name);
                return GetFunctionItem(db, name);
            }
        }

        /// <summary>
        /// 获取表的字段列表
        /// </summary>
        public DataTable GetTableFieldList(ConnectionInfo info, string dbName, string tableName)
        {
            using (FishDbContext db = new FishDbContext(PluginId, GetDbConnectionString(info, dbName), false)) {
                return GetTableFieldList(db, tableName);
            }
        }

        /// <summary>
        /// 删除对象
        /// </summary>
        public void DeleteObject(ConnectionInfo info, string dbName, string name, ItemType type)
        {
            using (FishDbContext db = new FishDbContext(PluginId, GetDbConnectionString(info, dbName), false)) {
                // The subclass script runs as plain text on a connection already scoped to dbName,
                // and the affected-row count is discarded.
                db.CreateCommand(GetDeleteObjectScript(name, type), CommandType.Text);
                db.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
