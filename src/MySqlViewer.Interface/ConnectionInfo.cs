/*
 * Credentials that BasePlugin turns into the server, user id and password connection-string keys.
 */
namespace MySqlViewer.Interface
{
    /// <summary>
    /// 一个数据库服务器的连接信息
    /// </summary>
    public sealed class ConnectionInfo
    {
        public string ServerIP { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
