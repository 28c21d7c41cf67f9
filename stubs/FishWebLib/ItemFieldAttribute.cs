// Stand-in for FishWebLib's ItemFieldAttribute, written from its callers.
using System;

namespace FishWebLib
{
    /// <summary>
    /// 字段对应的数据库列名
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ItemFieldAttribute : Attribute
    {
        public string DbFieldName { get; set; }
    }
}
