// Stand-in for FishWebLib's AppSettingReader, written from its callers.
using System.Configuration;

namespace FishWebLib
{
    public static class AppSettingReader
    {
        /// <summary>
        /// 读取 appSettings 中的整数，缺少或不在 minValue..maxValue 之间时返回 defaultValue
        /// </summary>
        public static int GetInt(string key, bool mustExist, int defaultValue, int minValue, int maxValue)
        {
            int value;
            if (int.TryParse(ConfigurationManager.AppSettings[key], out value) && value >= minValue && value <= maxValue)
                return value;
            return defaultValue;
        }
    }
}
