/*
 * Integration tests of the MySQL plugin against a local server with fixed credentials.
 * ScratchDatabases, shared by the test class, recreates two scratch databases holding two objects
 * of each kind and initialises the plugin as the example program does. Tests use only IPlugin, and
 * none relies on test order: the copy test adds no table, and the delete test makes its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using MySqlViewer.Interface;
using MySqlViewer.Plugin.MySql;
using Xunit;

namespace MySqlViewer.Plugin.Tests
{
    /// <summary>
    /// 临时数据库 mvtest_a 放测试对象，mvtest;b（名中带分号）接收复制与删除；插件如主程序那样加载
    /// </summary>
    public sealed class ScratchDatabases : IDisposable
    {
        /// <summary>
        /// Created as the concrete class but used only through IPlugin; because xUnit builds a
        /// class fixture once, Init runs once for all tests.
        /// </summary>
        public readonly IPlugin Plugin = new MySqlBLL();

        public ScratchDatabases()
        {
            // Pairs are created b before a, so listings must sort; the doubled backtick makes a
            // table named a`tbl.
            Run("DROP DATABASE IF EXISTS mvtest_a", "DROP DATABASE IF EXISTS `mvtest;b`", "CREATE DATABASE mvtest_a", "CREATE DATABASE `mvtest;b`",
                "CREATE TABLE mvtest_a.b_tbl (id INT PRIMARY KEY, name VARCHAR(20))", "CREATE TABLE mvtest_a.`a``tbl` (id INT)",
                "CREATE VIEW mvtest_a.v_b AS SELECT 2 AS two", "CREATE VIEW mvtest_a.v_a AS SELECT 1 AS one",
                "CREATE PROCEDURE mvtest_a.p_b() SELECT 2", "CREATE PROCEDURE mvtest_a.p_a() SELECT 1",
                "CREATE FUNCTION mvtest_a.f_b() RETURNS INT DETERMINISTIC RETURN 2", "CREATE FUNCTION mvtest_a.f_a() RETURNS INT DETERMINISTIC RETURN 1");
            DbProviderFactories.RegisterFactory("MySql.Data.MySqlClient", MySqlClientFactory.Instance);
            Plugin.Init();
        }

        /// <summary>
        /// Uses its own MySqlConnection, separate from the plugin; statements run in order and the
        /// first failure stops the rest.
        /// </summary>
        public static void Run(params string[] statements)
        {
            using (MySqlConnection conn = new MySqlConnection("server=localhost;user id=viewer;password=viewer")) {
                conn.Open();
                foreach (string sql in statements)
                    new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // No IF EXISTS here, since both databases exist from the constructor.
            Run("DROP DATABASE mvtest_a", "DROP DATABASE `mvtest;b`");
        }
    }

    public sealed class MySqlBLLTests : IClassFixture<ScratchDatabases>
    {
        static readonly ConnectionInfo Info = new ConnectionInfo { ServerIP = "localhost", UserName = "viewer", Password = "viewer" };
        readonly IPlugin _plugin;

        public MySqlBLLTests(ScratchDatabases dbs)
        {
            _plugin = dbs.Plugin;
        }

        [Fact]
        public void ListsDatabasesWithoutSystemOnes()
        {
            List<string> names = _plugin.GetDatabaseNames(Info);
            Assert.Contains("mvtest_a", names);
            Assert.DoesNotContain("information_schema", names);
            Assert.DoesNotContain("mysql", names);
        }

        [Fact]
        public void ListsNamesOfEachKindInOrder()
        {
            Assert.Equal(new[] { "a`tbl", "b_tbl" }, _plugin.GetDbItemNames(Info, "mvtest_a", ItemType.Table));
            Assert.Equal(new[] { "v_a", "v_b" }, _plugin.GetDbItemNames(Info, "mvtest_a", ItemType.View));
            Assert.Equal(new[] { "p_a", "p_b" }, _plugin.GetDbItemNames(Info, "mvtest_a", ItemType.Procedure));
            Assert.Equal(new[] { "f_a", "f_b" }, _plugin.GetDbItemNames(Info, "mvtest_a", ItemType.Function));
        }

        /// <summary>
        /// Only substrings are checked; the table case expects a`tbl quoted again, with the
        /// backtick doubled.
        /// </summary>
        [Theory]
        [InlineData("a`tbl", ItemType.Table, "CREATE TABLE `a``tbl`")]
        [InlineData("v_a", ItemType.View, "VIEW `v_a` AS select 1 AS `one`")]
        [InlineData("p_a", ItemType.Procedure, "PROCEDURE `p_a`()\nSELECT 1")]
        [InlineData("f_a", ItemType.Function, "FUNCTION `f_a`() RETURNS int(11)\n    DETERMINISTIC\nRETURN 1")]
        public void GetsCodeOfEachKind(string name, ItemType type, string expected)
        {
            ItemCode code = _plugin.GetItemCode(Info, "mvtest_a", name, type);
            Assert.Equal(type, code.Type);
            Assert.Contains(expected, code.SqlScript);
        }

        [Fact]
        public void UnknownObjectThrows()
        {
            // An unknown procedure name surfaces as the driver's MySqlException, not as null.
            Assert.Throws<MySqlException>(() => _plugin.GetItemCode(Info, "mvtest_a", "nothing", ItemType.Procedure));
        }

        [Fact]
        public void GetsTableFieldList()
        {
            DataTable fields = _plugin.GetTableFieldList(Info, "mvtest_a", "b_tbl");
            // Rows follow column order; the table uses the column names Field and Key, with PRI
            // marking the primary key.
            Assert.Equal(new object[] { "id", "name" }, new[] { fields.Rows[0]["Field"], fields.Rows[1]["Field"] });
            Assert.Equal("PRI", fields.Rows[0]["Key"]);
        }

        [Fact]
        public void CopiesObjectsIntoAnotherDatabaseTwice()
        {
            List<ItemCode> list = new List<ItemCode> {
                _plugin.GetItemCode(Info, "mvtest_a", "p_a", ItemType.Procedure),
                _plugin.GetItemCode(Info, "mvtest_a", "f_a", ItemType.Function),
                _plugin.GetItemCode(Info, "mvtest_a", "v_a", ItemType.View) };
            // The second pass copies over objects that already exist and must still report all 3.
            for (int i = 0; i < 2; i++)
                Assert.Equal("操作成功，共复制了 3 个对象。", _plugin.UpdateProcedures(Info, "mvtest;b", list));
            // mvtest;b ends with exactly the one copied name of each type.
            foreach (ItemCode item in list)
                Assert.Equal(new[] { item.Name }, _plugin.GetDbItemNames(Info, "mvtest;b", item.Type));
        }

        [Fact]
        public void DeletesObject()
        {
            // Made with Run so the test needs no copy step; mvtest;b has no other tables because
            // the copy test copies no table.
            ScratchDatabases.Run("CREATE TABLE `mvtest;b`.gone (id INT)");
            _plugin.DeleteObject(Info, "mvtest;b", "gone", ItemType.Table);
            Assert.Empty(_plugin.GetDbItemNames(Info, "mvtest;b", ItemType.Table));
        }

        [Fact]
        public void SplitsCodeOnNewLineOnlyByDefault()
        {
            // Only the line feed splits, so the carriage return of the CRLF stays at the end of
            // the first line.
            Assert.Equal(new[] { "a\r", "b", "c" }, _plugin.SplitCodeToLineArray("a\r\nb\nc"));
        }
    }
}
