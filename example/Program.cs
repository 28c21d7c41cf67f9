/*
 * Command-line driver that loads the MySQL plugin as the host program would and runs one command
 * on a server. Arguments are server, user, password, command and an optional database, followed by
 * arguments specific to each command. Commands go through IPlugin on a cloned instance, and any
 * exception prints its message to standard error and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using MySqlViewer.Interface;
using MySqlViewer.Plugin.MySql;

namespace MySqlViewer.Example
{
    /// <summary>
    /// 代替 MySqlViewer 主程序：加载插件，对一个服务器执行一条命令
    /// </summary>
    internal static class Program
    {
        static int Main(string[] args)
        {
            try {
                // Registered under this invariant name before Init, the same order the test
                // fixture uses.
                DbProviderFactories.RegisterFactory("MySql.Data.MySqlClient", MySqlClientFactory.Instance);
                MySqlBLL bll = new MySqlBLL();
                bll.Init();
                // Commands run on the clone, not on bll.
                IPlugin plugin = bll.CloneInstance();
                ConnectionInfo info = new ConnectionInfo { ServerIP = args[0], UserName = args[1], Password = args[2] };
                string db = args.Length > 4 ? args[4] : null;
                switch (args[3]) {
                    case "databases":
                        Console.WriteLine(string.Join("\n", plugin.GetDatabaseNames(info)));
                        break;
                    case "list":
                        Console.WriteLine(string.Join("\n", plugin.GetDbItemNames(info, db, ParseType(args[5]))));
                        break;
                    case "code":
                        // Argument 5 is the type and 6 the name; lines are numbered from 1 and
                        // padded to width 4, as "   1  CREATE ...".
                        string[] lines = plugin.SplitCodeToLineArray(plugin.GetItemCode(info, db, args[6], ParseType(args[5])).SqlScript);
                        for (int i = 0; i < lines.Length; i++)
                            Console.WriteLine("{0,4}  {1}", i + 1, lines[i]);
                        break;
                    case "fields":
                        foreach (DataRow row in plugin.GetTableFieldList(info, db, args[5]).Rows)
                            Console.WriteLine(string.Join("\t", row.ItemArray));
                        break;
                    case "copy":
                        List<ItemCode> list = new List<ItemCode>();
                        // Reads from db (argument 4) and copies into target argument 5; argument 6
                        // is one type for every name from argument 7 on.
                        for (int i = 7; i < args.Length; i++)
                            list.Add(plugin.GetItemCode(info, db, args[i], ParseType(args[6])));
                        Console.WriteLine(plugin.UpdateProcedures(info, args[5], list));
                        break;
                    case "delete":
                        plugin.DeleteObject(info, db, args[6], ParseType(args[5]));
                        break;
                    default:
                        throw new ArgumentException("unknown command: " + args[3]);
                }
                return 0;
            } catch (Exception ex) {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        static ItemType ParseType(string name)
        {
            // Case-insensitive, so "procedure" works; a number such as "2" also parses, to
            // Procedure.
            return (ItemType)Enum.Parse(typeof(ItemType), name, true);
        }
    }
}
