/*
 * Connects a map item to a WeChat account. Loading and updates build or refresh a TAPWeiXin from
 * the appid and appsecret in MapString plus the item's sub-rows, and access events that pass the
 * filter are sent to followers on a background thread. Sub-rows map follower OpenIds (Field) to
 * display settings, and GetWeixAtListAll joins them with the follower list. Everything reads the
 * APObject in m_data, so LoadItem must run first.
 */
using NorleVo;
using AcsSystem;
using System;
using System.Collections;
using System.Threading;
using WeiXin;

namespace WebServer
{
    public class APWeixin : TMapItem
    {
        protected override void LoadItemSub(int index)
        {
            base.LoadItemSub(index);
            Hashtable MapTong = APExternal.ToHashtable(m_data.MapString);
            ArrayList Item = DALMapItemSub.GetbyIdAndOrder(m_data.id);
            m_data.APObject = new TAPWeiXin(
                APExternal.ToString(MapTong["appid"], ""),
                APExternal.ToString(MapTong["appsecret"], ""),
                Item
                );
        }
        public override void UpdateRealData(ref RMapObject rec)
        {
            TAPWeiXin wx = (TAPWeiXin)rec.APObject;
            if (wx != null)
            {
                Hashtable MapString = APExternal.ToHashtable(rec.MapString);

                ArrayList Item =  GetMapItemSub(rec.id);

                wx.setWeiXin(
                     APExternal.ToString(MapString["appid"], ""),
                     APExternal.ToString(MapString["appsecret"], ""),
                     Item
                    );
                rec.APObject = wx;
            }
        }
        /// <summary>
        /// 获取关注列表
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private ArrayList GetWeixAtList(string userid, string id)
        {
            ArrayList recs = new ArrayList();
            RMapObject obj = m_data;
            // Only the owner or a shared user gets followers; everyone else gets an empty list.
            if (userid == obj.UserID || DBUtil.checkIdinShare(userid, obj.ShareUser))
            {
                TAPWeiXin wx = (TAPWeiXin)obj.APObject;
                if (wx != null)
                {
                    wx.GetAttentions();
                    for (int i = 0; i < wx.Users.Count; i++)
                    {
                        Hashtable dt = new Hashtable();

                        dt["NickName"] = wx.Users[i].NickName;
                        dt["OpenId"] = wx.Users[i].OpenId;
                        dt["City"] = wx.Users[i].City;
                        string HeadImg = wx.Users[i].HeadImgUrl;
                        if (!string.IsNullOrEmpty(HeadImg))
                            dt["Image"] = HeadImg.Replace("\\", "");
                        recs.Add(dt);
                    }
                }
            }
            return recs;
        }

        public ArrayList GetWeixAtListAll(string userid, string id)
        {
            // Each follower is matched to the first sub-row whose Field equals its OpenId; that
            // row's css entries are copied onto the follower record along with Format, css, Field
            // and Name. Followers with no matching row are still returned, carrying only NickName,
            // OpenId, City and Image.
            ArrayList atList = (ArrayList)GetMapItemSub(id);
            ArrayList weixList = GetWeixAtList(userid, id);

            ArrayList recs = new ArrayList();
            for (int i = 0; i < weixList.Count; i++)
            {
                Hashtable wxa = (Hashtable)weixList[i];

                for (int j = 0; j < atList.Count; j++)
                {
                    Hashtable atL = (Hashtable)atList[j];
                    if (Object.Equals(wxa["OpenId"], atL["Field"]))
                    {
                        Hashtable cssHs = APExternal.ToHashtable(atL["css"]);
                        foreach (DictionaryEntry hsSub in cssHs)
                            wxa.Add(hsSub.Key, hsSub.Value);


                        wxa["Format"] = atL["Format"];
                        wxa["css"] = atL["css"];
                        wxa["Field"] = atL["Field"];
                        wxa["Name"] = atL["Name"];
                        break;
                    }
                }
                recs.Add(wxa);
            }

            return recs;
        }
        public override void AddMapItemSub(string userid, string mid, ArrayList rows)
        {
            // Sub-rows are rewritten first, then read back and handed to the WeChat object, so it
            // uses the new list without a reload.
            base.AddMapItemSub(userid, mid, rows);
            ArrayList ants = (ArrayList)GetMapItemSub(mid);
            UpdateCfg(ants);
        }
        private void UpdateCfg(ArrayList at)
        {
            TAPWeiXin wx = (TAPWeiXin)m_data.APObject;
            // Before LoadItem has created the WeChat object there is nothing to update.
            if (wx == null)
                return;
            wx.AtList = at;
        }
        public override bool EventDispatch(ref RAcsEvent Data, string fhead, string guid = null)
        {
            //过滤条件
            if (!map.Filter.Filter(m_data.Filter, Data))
                return false;
            // Data2 copies the event because a ref parameter cannot be captured by the lambda
            // below.
            var Data2 = Data;
            //取事件，微信发送超时
            if (Math.Abs((DateTime.Now - Data.Datetime).TotalSeconds) > 10)
                return false;

            // Events more than 10 seconds from now in either direction were dropped above, e.g. an
            // event 12 s old gives 12 > 10. The item also needs a WeChat object, Enable set in
            // MapString, and an online connection.
            if (m_data.APObject == null)
                return false;

            Hashtable MapString = APExternal.ToHashtable(m_data.MapString);
            bool enable = APExternal.ToBoolean(MapString["Enable"]);
            if (!enable)
                return false;
            TAPWeiXin wx = (TAPWeiXin)m_data.APObject;
            if (!wx.Online)
                return false;
            string msg;
           
            // Alarms fill WeiXin_1 with the event type and time, and card swipes fill WeiXin_2
            // with those plus card and employee details; placeholders beyond {1} or {7}
            // respectively would make string.Format throw.
            if (Data.isAlarm)//报警信息
            {

                string Msg = Language.Current.WeiXin_1;
                msg = string.Format(Msg, Data.EventTypeStr, Data.Datetime.ToString());
            }
            else//正常刷卡
            {
                string Msg = Language.Current.WeiXin_2;
                msg = string.Format(Msg, Data.EventTypeStr, Data.Datetime.ToString(),
                  Data.Emp.CardNo, Data.Emp.EmployeeName, Data.Emp.EmployeeCode, Data.Emp.DeptName, Data.Emp.JobName, Data.Emp.Phone);
            }
            // NUL characters are stripped from the formatted text before sending.
            msg = msg.Replace("\x0", "");
            // The send runs on a new thread after a 1.5 second wait, so true means the message was
            // queued, not delivered.
            ThreadStart WTask = () =>
            {
                Thread.Sleep(1500);
                wx.SendMessage2All(Data2.isAlarm, msg, Data2);
            };
            Thread WTs = new Thread(WTask);
            WTs.Start();
            return true;
        }

        /// <summary>
        /// 获取实时状态
        /// </summary>
        /// <returns></returns>
        public override RMapRealData GetRealData()
        {
            RMapObject data = new RMapObject();
            data = m_data;
            //初始化
            data.Result = "false";
            // Result becomes "True" or "False" from the connection state, or stays "false" when no
            // WeChat object exists.
            if (data.APObject != null)
                data.Result = ((TAPWeiXin)data.APObject).Online.ToString();
            return new RMapRealData(data);
        }
        public void Remove(RMapObject data)
        {
            // Stop is called on the APObject of the record passed in, not on this item's m_data.
            TAPWeiXin weixC = (TAPWeiXin)data.APObject;
            weixC.Stop();
        }

        public override Hashtable GetMapObj(string id)
        {
            ArrayList recs = GetMapObjCfg(id);
            return DBUtil.GetFirstRec(recs);
        }
    }
}
