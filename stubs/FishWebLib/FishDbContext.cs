// Stand-in for FishWebLib's FishDbContext, written from its callers; the work is ADO.NET's.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace FishWebLib
{
    public sealed class FishDbContext : IDisposable
    {
        static readonly Dictionary<string, DbProviderFactory> s_factories = new Dictionary<string, DbProviderFactory>();

        DbCommand _command;

        /// <summary>
        /// 登记一种数据库的提供程序；提供程序未注册时 DbProviderFactories 抛出异常
        /// </summary>
        public static void RegisterDataBaseConnectionInfo(string configName, string providerName, string paramPrefix, string defaultConnString)
        {
            s_factories[configName] = DbProviderFactories.GetFactory(providerName);
        }

        /// <summary>
        /// 用登记的提供程序创建并打开连接
        /// </summary>
        public FishDbContext(string configName, string connectionString, bool useTransaction)
        {
            Connection = s_factories[configName].CreateConnection();
            Connection.ConnectionString = connectionString;
            Connection.Open();
        }

        public DbConnection Connection { get; private set; }

        public void CreateCommand(string text, CommandType type)
        {
            _command = Connection.CreateCommand();
            _command.CommandText = text;
            _command.CommandType = type;
        }

        public DataTable ExecuteSelectCommand()
        {
            DataTable table = new DataTable();
            using (DbDataReader reader = _command.ExecuteReader()) {
                table.Load(reader);
            }
            return table;
        }

        /// <summary>
        /// 返回每行第一列
        /// </summary>
        public List<string> ExecuteSelectCommandToStringList()
        {
            List<string> list = new List<string>();
            foreach (DataRow row in ExecuteSelectCommand().Rows)
                list.Add(Convert.ToString(row[0]));
            return list;
        }

        /// <summary>
        /// 将第一行转成对象：每个 [ItemField] 字段取 DbFieldName 所指的列，没有该列时保持原值
        /// </summary>
        public T ExecuteSelectCommandGetBllObject<T>(bool arg1, bool arg2) where T : new()
        {
            DataTable table = ExecuteSelectCommand();
            T obj = new T();
            foreach (FieldInfo field in typeof(T).GetFields()) {
                ItemFieldAttribute attr = field.GetCustomAttribute<ItemFieldAttribute>();
                if (attr != null && table.Columns.Contains(attr.DbFieldName))
                    field.SetValue(obj, Convert.ChangeType(table.Rows[0][attr.DbFieldName], field.FieldType));
            }
            return obj;
        }

        public int ExecuteNonQuery()
        {
            return _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
