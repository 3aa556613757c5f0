/*
 * Drives weather map items: on load it creates a weather object from the Province, District and
 * City in MapString. Updates refresh that object's location, and the item's result is the weather
 * the object reports.
 */
using AcsSystem;
using System.Collections;

namespace WebServer
{
    public class APWeather:TMapItem
    {
        protected override void LoadItemSub(int index)
        {
            // The base loading runs first, so sub-rows are counted before APObject is replaced
            // with the weather object.
            base.LoadItemSub(index);
            Hashtable MapTong = APExternal.ToHashtable(m_data.MapString);
            //初始化Weather
            m_data.APObject=map.InitWeather(
                       APExternal.ToString(MapTong["Province"], ""),
                       APExternal.ToString(MapTong["District"], ""),
                       APExternal.ToString(MapTong["City"], ""), index);
        }
        public override void UpdateRealData(ref RMapObject rec)
        {
            Hashtable MapString = APExternal.ToHashtable(rec.MapString);
            // APObject is null when loading produced no weather object, and then the location
            // update is skipped.
            TAPWeatherBase WeatherC = (TAPWeatherBase)rec.APObject;
            if (WeatherC != null)
            {
                WeatherC.SetWeatherConfig(
                       APExternal.ToString(MapString["Province"], ""),
                       APExternal.ToString(MapString["District"], ""),
                       APExternal.ToString(MapString["City"], ""));
                rec.APObject = WeatherC;
            }
        }
        public override RMapRealData GetRealData()
        {
            RMapObject data = new RMapObject();
            data = m_data;
            //初始化天气
            data.Result = "false";
            // Result stays "false" unless a weather object exists to query.
            if (data.APObject != null)
                data.Result = ((TAPWeatherBase)data.APObject).getWeather();
            return new RMapRealData(data);
        }

    }
}
