/*
 * Edits a web application's configuration file in memory and then writes it back to disk. A
 * constructor opens the configuration for an application path. SetAppSetting and
 * SetConnectionString add or overwrite entries by key. The changes are written only when Save or
 * Dispose runs. Save clears the held configuration, so a Dispose after Save writes nothing more,
 * while disposing without Save still saves; calling the setters after Save finds no configuration
 * to edit.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
namespace NorleVo
{
    /// <summary>
    /// Web.Config设置
    /// </summary>
    public class ConfigurationOperator:IDisposable
    {
        private Configuration config;

        /// <summary>
        /// Takes the path from the current HTTP request, so this overload needs a live request
        /// context.
        /// </summary>
        public ConfigurationOperator()
            : this(HttpContext.Current.Request.ApplicationPath)
        {

        }
        public ConfigurationOperator(string path)
        {
            config = WebConfigurationManager.OpenWebConfiguration(path);
        }
        /// <summary>
        /// 设置AppSetting的value
        /// </summary>
        /// <param name="key">AppSettings键</param>
        /// <param name="value">AppSettings设置值</param>
        public void SetAppSetting(string key, string value)
        {
            AppSettingsSection app = (AppSettingsSection)config.GetSection("appSettings");
            // Adds the key when it is missing and otherwise overwrites its value, so repeated
            // calls with one key leave a single entry.
            if (app.Settings[key] == null)
            {
                app.Settings.Add(key, value);
            }
            else
            {
                app.Settings[key].Value = value;
            }
        }
        /// <summary>
        /// 设置数据连接字符串
        /// </summary>
        /// <param name="key">数据连接key</param>
        /// <param name="connectionString">数据连接字符串</param>
        public void SetConnectionString(string key, string connectionString)
        {
            ConnectionStringsSection connectionStringsSection = (ConnectionStringsSection)config.GetSection("connectionStrings");
            // Same add-or-overwrite rule as SetAppSetting, applied to the connectionStrings
            // section.
            if (connectionStringsSection.ConnectionStrings[key] == null)
            {
                ConnectionStringSettings settings = new ConnectionStringSettings(key, connectionString);
                connectionStringsSection.ConnectionStrings.Add(settings);
            }
            else
            {
                connectionStringsSection.ConnectionStrings[key].ConnectionString = connectionString;
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            config.Save();
            config = null;
        }

        public void Dispose()
        {
            if (config != null)
            {
                config.Save();
            }
        }
    }
}
