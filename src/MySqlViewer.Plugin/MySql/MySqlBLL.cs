/*
 * Supplies the MySQL version of the viewer plugin. It lists databases, procedures, functions,
 * tables and views through information_schema or SHOW statements, fetches each object's CREATE
 * text through SHOW CREATE into small row classes, and writes objects back by dropping and
 * recreating them. Every query runs on a FishDbContext that the caller passes in, except
 * UpdateProcedures, which opens its own connection. Init registers the provider under the plugin
 * id, so it must run before any context is built with that id. Names placed inside backticks
 * always pass through QuoteName first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using FishWebLib;
using MySqlViewer.Interface;

namespace MySqlViewer.Plugin.MySql
{
    #region "数据结构定义"

    /// <summary>
    /// Receives the one row of SHOW CREATE PROCEDURE; each attribute ties a field to the result
    /// column whose header it names.
    /// </summary>
    internal sealed class SPInfoItem
    {
        [FishWebLib.ItemFieldAttribute(DbFieldName = "Procedure")]
        public string ProcedureName;

        /// <summary>
        /// Holds the full CREATE statement, the only field the code reads back.
        /// </summary>
        [FishWebLib.ItemFieldAttribute(DbFieldName = "Create Procedure")]
        public string StatementBody;
    }


    /// <summary>
    /// Row shape of SHOW CREATE TABLE, filled the same way as SPInfoItem.
    /// </summary>
    internal sealed class TblInfoItem
    {
        [FishWebLib.ItemFieldAttribute(DbFieldName = "Table")]
        public string TableName;

        [FishWebLib.ItemFieldAttribute(DbFieldName = "Create Table")]
        public string StatementBody;
    }

    /// <summary>
    /// Row shape of SHOW CREATE VIEW.
    /// </summary>
    internal sealed class ViewInfoItem
    {
        [FishWebLib.ItemFieldAttribute(DbFieldName = "View")]
        public string ViewName;

        [FishWebLib.ItemFieldAttribute(DbFieldName = "Create View")]
        public string StatementBody;
    }

    /// <summary>
    /// Row shape of SHOW CREATE FUNCTION; GetFunctionItem reads only StatementBody.
    /// </summary>
    internal sealed class FunctionInfoItem
    {
        [FishWebLib.ItemFieldAttribute(DbFieldName = "View")]
        public string ViewName;

        [FishWebLib.ItemFieldAttribute(DbFieldName = "Create Function")]
        public string StatementBody;
    }
    #endregion


    public sealed class MySqlBLL : BasePlugin
    {
        #region "私有静态变量"

        /// <summary>
        /// Chooses the separator used by SplitCodeToLineArray; it is set once, in the static
        /// constructor, from the MySqlNewLineMode app setting.
        /// </summary>
        static readonly int NewLineMode;
        static readonly string STR_PluginId = "dfdc97b1-4eae-47ce-bf74-684296a96f00";
        static readonly string STR_MySql = "MySql";
        /// <summary>
        /// Shared by every instance, so once registration succeeds it is not repeated for the rest
        /// of the process.
        /// </summary>
        static bool s_init = false;

        /// <summary>
        /// The split tables are static so each call to SplitCodeToLineArray reuses them instead of
        /// allocating new ones.
        /// </summary>
        static readonly char[] s_splitLf = new char[] { '\n' };
        static readonly char[] s_splitCr = new char[] { '\r' };
        static readonly string[] s_splitCrLf = new string[] { "\r\n" };
        static readonly string[] s_splitLfCr = new string[] { "\n\r" };


        #endregion

        #region "构造函数"

        /// <summary>
        /// Runs once before the type is first used, so NewLineMode stays fixed for the life of the
        /// process and a changed setting takes effect only after a restart.
        /// </summary>
        static MySqlBLL()
        {
            NewLineMode = AppSettingReader.GetInt("MySqlNewLineMode", false, 1, 1, 4);
        }

   

        #endregion


        public override string PluginId
        {
            get { return STR_PluginId; }
        }

        public override string PluginName
        {
            get { return STR_MySql; }
        }

        /// <summary>
        /// 初始化插件
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Init()
        {
            // s_init is set only after registration succeeds, so a failed attempt leaves it false
            // and the next call tries again.
            if (s_init) return;
            try {
                FishDbContext.RegisterDataBaseConnectionInfo(STR_PluginId, "MySql.Data.MySqlClient", "@", "xxxxxxxxxx");
            } catch {
                // Any failure in registration is replaced by a message saying the MySQL client
                // library could not be loaded and must be installed; the original exception is
                // dropped.
                throw new Exception("程序不能访问MySql类型的数据库，因为不能加载MySql.data.dll 。\r\n请到http://www.mysql.com/downloads/connector/net \r\n下载Connector/Net并安装，然后重启程序再试一次。");
            }
            s_init = true;
        }

        /// <summary>
        /// 复制一份相同的对象
        /// </summary>
        /// <returns></returns>
        public override IPlugin CloneInstance()
        {
            // Returns a fresh instance because there is no per-instance state to copy; the static
            // fields stay shared.
            return new MySqlBLL();
        }

        /// <summary>
        /// 将代码切分成行，返回切分的代码集
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public override string[] SplitCodeToLineArray(string code)
        {
            // Mode 1 splits on LF, 2 on CR, 3 on CRLF, and any other value on LF followed by CR.
            // Example: "a\r\nb" in mode 1 gives "a\r" and "b", while mode 3 gives "a" and "b".
            // Empty parts are kept, so a trailing separator yields a final empty line.
            if (NewLineMode == 1)
                return code.Split(s_splitLf, StringSplitOptions.None);
            if (NewLineMode == 2)
                return code.Split(s_splitCr, StringSplitOptions.None);
            if (NewLineMode == 3)
                return code.Split(s_splitCrLf, StringSplitOptions.None);
            return code.Split(s_splitLfCr, StringSplitOptions.None);
        }

        /// <summary>
        /// 转义反引号标识符中的反引号
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string QuoteName(string name)
        {
            // Doubling each backtick stops a name inside `...` from ending the identifier early:
            // a`b becomes a``b and is sent as `a``b`. Null passes through unchanged.
            return name == null ? name : name.Replace("`", "``");
        }

        #region "子类实现基本方法"

        /// <summary>
        /// 获取数据库列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected override List<string> GetDatabaseNames(FishDbContext db)
        {
            // SHOW DATABASES lists every schema visible to the login.
            db.CreateCommand("show databases", CommandType.Text);
            List<string> list = db.ExecuteSelectCommandToStringList();
            // Removes the two system schemas. List.Remove is case-sensitive, removes only the
            // first match, and does nothing when the name is absent.
            list.Remove("information_schema");
            list.Remove("mysql");
            return list;
        }

        /// <summary>
        /// 获取存储过程列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected override List<string> GetDbProcedureNames(FishDbContext db)
        {
            // DATABASE() limits the list to the schema the connection is currently using, so the
            // context must be opened on the target database; results come back sorted by name.
            string cmdText = "select ROUTINE_NAME from information_schema.ROUTINES where ROUTINE_TYPE = 'PROCEDURE' AND ROUTINE_SCHEMA = DATABASE() order by ROUTINE_NAME ";
            db.CreateCommand(cmdText, CommandType.Text);
            return db.ExecuteSelectCommandToStringList();
        }

        /// <summary>
        /// 获取函数列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected override List<string> GetDbFunctionNames(FishDbContext db)
        {
            string cmdText = "select ROUTINE_NAME from information_schema.ROUTINES where ROUTINE_TYPE = 'FUNCTION' AND ROUTINE_SCHEMA = DATABASE() order by ROUTINE_NAME ";
            db.CreateCommand(cmdText, CommandType.Text);
            return db.ExecuteSelectCommandToStringList();
        }

        /// <summary>
        /// 获取表格列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected override List<string> GetDbTableNames(FishDbContext db)
        {
            // The 'BASE TABLE' filter leaves views out, because GetDbViewNames lists those
            // separately.
            string cmdText = "select TABLE_NAME from information_schema.tables where TABLE_TYPE = 'BASE TABLE' AND TABLE_SCHEMA = DATABASE() order by TABLE_NAME ";
            db.CreateCommand(cmdText, CommandType.Text);
            return db.ExecuteSelectCommandToStringList();
        }

        /// <summary>
        /// 获取视图列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected override List<string> GetDbViewNames(FishDbContext db)
        {
            string cmdText = "select TABLE_NAME from information_schema.views  where TABLE_SCHEMA = DATABASE() order by TABLE_NAME ";
            db.CreateCommand(cmdText, CommandType.Text);
            return db.ExecuteSelectCommandToStringList();
        }

        /// <summary>
        /// 获取存储过程代码项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override ItemCode GetProcedureItem(FishDbContext db, string name)
        {
            // SHOW CREATE returns one row. ExecuteSelectCommandGetBllObject maps its columns into
            // SPInfoItem by the attribute names, and the ItemCode keeps the caller's name rather
            // than the one in the row.
            db.CreateCommand(string.Format("show create procedure `{0}`", QuoteName(name)), CommandType.Text);
            SPInfoItem info = db.ExecuteSelectCommandGetBllObject<SPInfoItem>(false, false);
            return new ItemCode(name, ItemType.Procedure, info.StatementBody);
        }

        /// <summary>
        /// 获取函数代码项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override ItemCode GetFunctionItem(FishDbContext db, string name)
        {
            db.CreateCommand(string.Format("show create function `{0}`", QuoteName(name)), CommandType.Text);
            FunctionInfoItem info = db.ExecuteSelectCommandGetBllObject<FunctionInfoItem>(false, false);
            return new ItemCode(name, ItemType.Function, info.StatementBody);
        }

        /// <summary>
        /// 获取视图代码项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override ItemCode GetViewItem(FishDbContext db, string name)
        {
            db.CreateCommand(string.Format("show create view `{0}`", QuoteName(name)), CommandType.Text);
            ViewInfoItem info = db.ExecuteSelectCommandGetBllObject<ViewInfoItem>(false, false);
            return new ItemCode(name, ItemType.View, info.StatementBody);
        }

        /// <summary>
        /// 获取表架构代码项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override ItemCode GetTableItem(FishDbContext db, string name)
        {
            db.CreateCommand(string.Format("show create table `{0}`", QuoteName(name)), CommandType.Text);
            TblInfoItem info = db.ExecuteSelectCommandGetBllObject<TblInfoItem>(false, false);
            return new ItemCode(name, ItemType.Table, info.StatementBody);
        }

        /// <summary>
        /// 获取表的字段列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected override DataTable GetTableFieldList(FishDbContext db, string tableName)
        {
            // DESCRIBE returns one row per column of the table, passed back as a raw DataTable.
            db.CreateCommand(string.Format("describe `{0}`", QuoteName(tableName)), CommandType.Text);
            return db.ExecuteSelectCommand();
        }

        /// <summary>
        /// 更新多个对象到数据库
        /// </summary>
        /// <param name="info"></param>
        /// <param name="dbName"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public override string UpdateProcedures(ConnectionInfo info, string dbName, List<ItemCode> list)
        {
            // Opens its own connection to dbName instead of taking a context, and disposes it when
            // the loop ends or throws.
            using (FishDbContext db = new FishDbContext(STR_PluginId, GetDbConnectionString(info, dbName), false)) {
                // 通过反射调用MySqlScript类
                Type scriptType = Type.GetType("MySql.Data.MySqlClient.MySqlScript, " + db.Connection.GetType().Assembly.ToString());
                // The script class is loaded by name from the same assembly as the live
                // connection's type, so a client library that lacks it ends in this exception.
                if (scriptType == null) throw new Exception("Please update MySql.Data.dll.");
                object instance = Activator.CreateInstance(scriptType);
                // With "$$" as the delimiter, the semicolons inside a routine body stay part of
                // one statement instead of splitting it apart.
                scriptType.InvokeMember("Delimiter", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null,instance,new object[]{"$$"});
                scriptType.InvokeMember("Connection", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, instance, new object[] { db.Connection });

                // Each object is dropped and then recreated, with one Execute per statement, in
                // list order. Nothing wraps the loop in a transaction, so a failure stops at that
                // item and the objects already handled keep their new definitions.
                foreach (ItemCode item in list) {
                    // The enum name goes straight into the DDL; for example, a Procedure named p`1
                    // yields DROP Procedure IF EXISTS `p``1`$$, and MySQL keywords are
                    // case-insensitive.
                    scriptType.InvokeMember("Query", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null , instance , new object[]{  
                      string.Format("DROP {0} IF EXISTS `{1}`$$", item.Type.ToString(), QuoteName(item.Name))  }
                    );                    
                    scriptType.InvokeMember("Execute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, instance, null);
                    // SqlScript is sent as it stands, followed by "$$" so the script parser sees
                    // where it ends.
                    scriptType.InvokeMember("Query", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, instance, new object[] { item.SqlScript + "$$" });
                    scriptType.InvokeMember("Execute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, instance, null);
                }
            }
            // The count is list.Count, and this line is reached only when every item ran without
            // throwing.
            return string.Format("操作成功，共复制了 {0} 个对象。", list.Count);
        }

        /// <summary>
        /// 获取删除对象的代码
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        protected override string GetDeleteObjectScript(string name, ItemType type)
        {
            // Builds the same DROP text as UpdateProcedures but without the "$$" delimiter, for
            // example DROP View IF EXISTS `v`.
            return string.Format("DROP {0} IF EXISTS `{1}`", type.ToString(), QuoteName(name));
        }

        #endregion


    }
}
