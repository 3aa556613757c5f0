/*
 * Supplies weather JSON for map labels from a configured URL template, cached for 30 minutes per
 * instance. TAPWeatherBase holds the location and the cached result, and getWeather calls the
 * subclass's QueryWeather only when the cache is stale. TAPWeather3 fills the template with the
 * escaped province, district and city and downloads the result.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Text;

namespace WebServer
{
    /// <summary>
    /// 地图天气标签的数据源：按省/区/市取天气，结果缓存 30 分钟
    /// </summary>
    public abstract class TAPWeatherBase
    {
        protected string Province = "";
        protected string District = "";
        protected string City = "";
        protected int Index;
        /// <summary>
        /// Starts as "false", the same no-data value getWeather returns after a failed query.
        /// </summary>
        private string lastResult = "false";
        private DateTime lastTime = DateTime.MinValue;

        public void SetWeatherConfig(string province, string district, string city)
        {
            // Changing any part of the location expires the cache, so the next getWeather queries
            // the new place at once. A null argument compares unequal to the stored "" and also
            // expires the cache.
            if (province != Province || district != District || city != City) lastTime = DateTime.MinValue;
            Province = province ?? "";
            District = district ?? "";
            City = city ?? "";
        }

        /// <summary>
        /// 天气JSON；取不到时为 "false"（地图标签显示为无数据）
        /// </summary>
        public string getWeather()
        {
            // While lastTime is MinValue the age is huge, so the first call always queries. After
            // that, a result from 09:00 is reused until 09:30.
            if ((DateTime.Now - lastTime).TotalMinutes < 30) return lastResult;
            string ret = QueryWeather();
            // Empty or failed answers are cached as "false" too, so after a failure the next query
            // waits the full 30 minutes.
            lastResult = string.IsNullOrEmpty(ret) ? "false" : ret;
            lastTime = DateTime.Now;
            return lastResult;
        }

        protected abstract string QueryWeather();
    }

    /// <summary>
    /// 天气接口3：appSettings "WeatherUrl"（{0}省 {1}区 {2}市，例 http://127.0.0.1:8090/weather?city={2}）返回的JSON；
    /// 未配置时无数据
    /// </summary>
    public class TAPWeather3 : TAPWeatherBase
    {
        public TAPWeather3(string province, string district, string city, int index)
        {
            SetWeatherConfig(province, district, city);
            Index = index;
        }

        protected override string QueryWeather()
        {
            string url = ConfigurationManager.AppSettings["WeatherUrl"];
            if (string.IsNullOrEmpty(url)) return "";
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    // The placeholders {0}, {1} and {2} receive the escaped province, district and
                    // city. A template using any higher index makes Format throw, which the catch
                    // logs and turns into "", and so into "false".
                    return wc.DownloadString(string.Format(url, Uri.EscapeDataString(Province),
                        Uri.EscapeDataString(District), Uri.EscapeDataString(City)));
                }
            }
            catch (Exception ex)
            {
                WebSocketLog.SetLog("TAPWeather3:" + ex.Message);
                return "";
            }
        }
    }
}
