/*
 * Reads and writes string settings in the application's isolated storage settings. AutoLoadStation
 * is the setting shown, and it is read as text, so a missing entry comes back as an empty string
 * rather than null.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace SuzhouBus
{
    /// <summary>
    /// 配置类
    /// </summary>
    public class SettingsHelper
    {
        #region 是否自动加载到站车辆数
        public static string AutoLoadStation
        {
            get
            {
                // Concatenating with "" turns a null from GetSetting into an empty string, so
                // callers such as BusLineInfo can call ToLower on it safely.
                return "" + GetSetting("AutoLoadStation");
            }
            set
            {
                AddSetting("AutoLoadStation", value);
            }
        }
        #endregion

        #region 配置信息保存部分
        /// <summary>
        /// The indexer alone would also replace an existing entry, so the stored result is the same
        /// whether or not the key existed.
        /// </summary>
        private static void AddSetting(string name, string value)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains(name))
            {
                // Remove the previously stored value.
                IsolatedStorageSettings.ApplicationSettings.Remove(name);
            }
            // Store the new value under the same key.
            IsolatedStorageSettings.ApplicationSettings[name] = value;
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static object GetSetting(string name)
        {
            // Returns null for an absent key instead of letting the indexer throw.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(name))
            {
                return IsolatedStorageSettings.ApplicationSettings[name];
            }
            return null;
        }
        #endregion
    }
}
