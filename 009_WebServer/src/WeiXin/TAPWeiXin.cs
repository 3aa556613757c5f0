/*
 * Keeps a session with the Weixin MP service through its SDK and sends text and image messages to
 * followers. A background thread calls CheckOnline once a second. While offline it requests an
 * access token on a counter, and while online it refreshes the token before it expires. After each
 * token fetch it reloads the follower list into Users whenever it is still online. The Send*2All
 * methods walk Users under its lock and use CheckWxConfig with the AtList settings to decide which
 * kinds of message each follower receives. Any failed API call sets Online to false, which moves
 * the next token attempt onto the offline counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Weixin.Mp.Sdk;
using Weixin.Mp.Sdk.Domain;
using Weixin.Mp.Sdk.Request;
using Weixin.Mp.Sdk.Response;
using WebServer;



namespace WeiXin
{
    class TAPWeiXin
    {
        string FAppID { get; set; }
        string FAppSecret { get; set; }
        /// <summary>
        /// Seconds counted by CheckOnline. It is reset only when the online branch triggers a
        /// refresh, so it also keeps counting while offline.
        /// </summary>
        int TimerToken = 0;
        /// <summary>
        /// Offline retry counter. A token request fires on the tick where it passes 10, so setting
        /// it to 11 makes the next tick retry at once.
        /// </summary>
        int TimerOnline = 0;

        public bool Online = false;

        /// <summary>
        /// Last token response. The other requests take the token from here rather than from
        /// accessToken.
        /// </summary>
        AccessTokenGetResponse response;
        public string accessToken;
        public string LastError;
        public AttentionsData AttentionsData;
        /// <summary>
        /// Rebuilt by GetAttentions and walked by the send methods, and every access goes through
        /// lock (Users).
        /// </summary>
        public List<User> Users = new List<User>();
        /// <summary>
        /// Each entry is expected to be a Hashtable whose "Field" holds an openid and whose "css"
        /// holds the send flags.
        /// </summary>
        public ArrayList AtList;

        private ThreadStart myThreadStart;
        private Thread schedulerThread;

        public TAPWeiXin(string appid, string secret, ArrayList vAt)
        {
            FAppID = appid;
            FAppSecret = secret;
            AtList = vAt;
            // Starting at 5 means the first token request happens on the sixth tick, about six
            // seconds after construction.
            TimerOnline = 5;
            myThreadStart = new ThreadStart(() =>
            {
                while (true)
                {
                    CheckOnline();
                    Thread.Sleep(1000);
                }
            });

            // The scheduler thread is started from the constructor, so polling begins as soon as
            // the object exists.
            Start();
        }

        public void setWeiXin(string appid, string secret, ArrayList vAt)
        {
            // Online is only forced to false when the app ID or secret actually changes.
            // CheckOnline then runs once on the caller's thread, which also advances both
            // counters.
            bool isChange = FAppID != appid || FAppSecret != secret;
            FAppID = appid;
            FAppSecret = secret;
            AtList = vAt;
            TimerOnline = 5;
            Online = (isChange) ? false : Online;
            CheckOnline();
        }
        ~TAPWeiXin()
        {
            if (schedulerThread != null) schedulerThread.Abort();
        }
        public bool SetAppID(string appid, string secret)
        {
            FAppID = appid;
            FAppSecret = secret;
            accessToken = "";
            Online = false;
            // Marks the session offline and sets the counter so the next scheduler tick requests a
            // new token. This method does not start the thread.
            TimerOnline = 11;
            return true;
        }
        public void Start()
        {
            schedulerThread = new Thread(myThreadStart);
            schedulerThread.Start();

        }
        public void Stop()
        {
            schedulerThread.Abort();
        }

        private void CheckOnline()
        {
            bool isTokenNeed = false;
            TimerToken++;
            //存在AccessToken，且在线状态判断必须存在
            if (Online)
            {
                //判断AccessToken的有效时间
                long timer = this.response.AccessToken.ExpiresIn;
                if (timer > 100) timer -= 100;
                if (timer > 1000) timer -= 1000;
                if (TimerToken >= timer)
                {
                    TimerToken = 0;
                    isTokenNeed = true;
                }
            }
            else
            {
                //每10次检查 一次微信的AccessToken
                TimerOnline++;
                if (TimerOnline > 10)
                {
                    TimerOnline = 0;
                    isTokenNeed = true;
                }
            }
            if (isTokenNeed)
            {
                isTokenNeed = false;
                this.GetAccessToken();
                // Followers are reloaded only when the token request succeeded.
                if (Online) GetAttentions();
            }

        }
        public bool GetAccessToken()
        {
            // Each call creates a new MpClient. On error the token is cleared and Online drops to
            // false, and the return value mirrors the response's error flag.
            var client = new MpClient();
            var AcParams = new AccessTokenGetRequest //所有参数都是必须的
            {
                AppIdInfo = new AppIdInfo()
                {
                    AppID = FAppID,
                    AppSecret = FAppSecret
                }
            };
            this.response = client.Execute(AcParams);
            if (!response.IsError)
            {
                this.accessToken = this.response.AccessToken.AccessToken;
                Online = true;
            }
            else
            {
                this.Online = false;
                this.accessToken = "";
            }
            return !response.IsError;

        }
        public bool GetAttentions()
        {
            if (String.IsNullOrEmpty(this.accessToken))
                return false;
            var client = new MpClient();
            var AcParams = new GetAttentionsRequest //所有参数都是必须的
            {
                AccessToken = this.response.AccessToken.AccessToken,
            };
            GetAttentionsResponse responseA = client.Execute(AcParams);
            if (responseA.IsError)
            {
                Online = false;
                LastError = responseA.ErrInfo.ErrCode.ToString() + "-" + responseA.ErrInfo.ErrMsg;
                return false;
            }
            AttentionsData = responseA.Attentions.data;
            lock (Users)
            {
                Users.Clear();
                for (int i = 0; i < responseA.Attentions.count; i++)
                {
                    string openid = responseA.Attentions.data.openid[i];
                    User userinfo = GetUserInfo(openid);
                    if (userinfo != null)
                        Users.Add(userinfo);
                }
                return true;
            }
        }
        private User GetUserInfo(string openid)
        {
            if (String.IsNullOrEmpty(this.accessToken))
                return null;
            var client = new MpClient();
            var AcParams = new GetUserInfoRequest //所有参数都是必须的
            {
                AccessToken = this.response.AccessToken.AccessToken,
                OpenId = openid
            };
            GetUserInfoResponse responseU = client.Execute(AcParams);
            if (responseU.IsError)
            {
                Online = false;
                LastError = responseU.ErrInfo.ErrCode.ToString() + "-" + responseU.ErrInfo.ErrMsg;
                return null;
            }
            return responseU.UserInfo;
        }
        public bool CheckWxConfig( string OpenId, ref bool sCardevent, ref bool sAlarm,ref bool sPhoto,ref bool sSnap)
        {
            sCardevent = false;
            sAlarm = false;
            sPhoto = false;
            sSnap = false;
            if (AtList == null)
                return false;

            for (int i = 0; i < AtList.Count; i++)
            {
                Hashtable at = (Hashtable)AtList[i];
                if (at == null) continue;

                string f = APExternal.ToString(at["Field"],"");
                if (f!= OpenId) continue;
                
                Hashtable config = APExternal.ToHashtable(at["css"]);
                sCardevent = APExternal.ToBoolean(config["SendEvent"]);
                sPhoto = APExternal.ToBoolean(config["SendPhoto"]);
                sAlarm = APExternal.ToBoolean(config["SendAlarm"]);
                sSnap = APExternal.ToBoolean(config["SendSnap"]);
                return true;
            }
            return false;
        }
        public bool SendTextMessage2All(bool isAlarm, string msg)
        {
            if (String.IsNullOrEmpty(this.accessToken))
                return false;

            bool rs = true;
            if (Users.Count <= 0) return false;
            
            bool sendVisit = false;  //可访问文件
            bool sendAlarm = false;  //可访问文件
            bool sendPhoto = false; //发送照片
            bool sendSnap = false; //发送抓拍
            /////////////////////////////向标记用户发送
            lock (Users)
            {
                for (int i = 0; i < Users.Count; i++)
                {
                    User ur = Users[i];
                    string openid = ur.OpenId;
                    if (ur == null) continue;
                    bool isCheck = CheckWxConfig(openid, ref sendVisit, ref sendAlarm, ref sendPhoto, ref sendSnap);
                    if (!isCheck) continue;
                    if (isAlarm && !sendAlarm ) continue; //设置不发报警
                    if (!isAlarm && !sendVisit) continue; //设置不发刷卡
                    rs = SendTextMessage(openid, msg) & rs;
                }
            } //lock
            return rs;
        }

        public bool SendMessage2All(bool isAlarm, string msg, WebServer.RAcsEvent data)
        {
            if (String.IsNullOrEmpty(this.accessToken))
                return false;

            bool rs = true;
            if (Users.Count <= 0) return false;
            
            bool sendVisit = false;  //可访问文件
            bool sendAlarm = false;  //可访问文件
            bool sendPhoto = false; //发送照片
            bool sendSnap = false; //发送抓拍

            string wapp= AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            //////向标记用户发送
            lock (Users)
            {
                for (int i = 0; i < Users.Count; i++)
                {
                    User ur = Users[i];
                    string openid = ur.OpenId;
                    if (ur == null) continue;
                    bool isCheck = CheckWxConfig(openid, ref sendVisit, ref sendAlarm, ref sendPhoto, ref sendSnap);
                    if (!isCheck) continue;

                    if (sendVisit && (!isAlarm))
                    {
                        rs = SendTextMessage(openid, msg) & rs;
                    }
                    if ((!isAlarm)&&(sendPhoto))
                    {
                        //人员照片
                        string file0 = wapp + "ProjectData\\EmpPhoto\\" + data.Emp.PhotoName;
                        if (File.Exists(file0)) rs = SendImageMessage(openid, file0) & rs;
                    }
                    if ((isAlarm) && (sendAlarm))
                    {
                        rs = SendTextMessage(openid, msg) & rs;
                    }
  
                    if (sendSnap)
                    {
                        //照片响比对的照片
                        for (int j = 0; j < data.Snaps.Count; j++)
                        {
                            string file2 = wapp + data.Snaps[j];
                            if (File.Exists(file2)) rs = SendImageMessage(openid, file2) & rs;
                        }
                    }
                }
            } //lock
            return rs;
        }
        public bool SendTextMessage(string openid, string msg)
        {
            if (String.IsNullOrEmpty(this.accessToken))
                return false;
            var msgText = new TextCustomMessage
            {
                AccessToken = this.response.AccessToken.AccessToken,
                Content = msg,
                MsgType = "text",
                ToUser = openid,
            };

            var responseText = MessageHandler.SendCustomMessage(this.response.AccessToken.AccessToken, msgText);
            if (responseText.IsError)
            {
                this.Online = false;
                this.TimerOnline = 11;
                LastError = responseText.ErrInfo.ErrCode.ToString() + "-" + responseText.ErrInfo.ErrMsg;
                return false;
            }
            return true;
        }



        public bool SendImageMessage2All(bool isAlarm, string imgfile)
        {
            if (String.IsNullOrEmpty(this.accessToken))
                return false;

            bool rs = true;
            if (Users.Count <= 0) return false;

            bool sendVisit = false;  //可访问文件
            bool sendAlarm = false;  //可访问文件
            bool sendPhoto = false; //发送照片
            bool sendSnap = false; //发送抓拍
                                   //////向标记用户发送
            lock (Users)
            {
                for (int i = 0; i < Users.Count; i++)
                {
                    User ur = Users[i];
                    string openid = ur.OpenId;
                    if (ur == null) continue;

                    bool isCheck = CheckWxConfig(openid, ref sendVisit, ref sendAlarm, ref sendPhoto, ref sendSnap);
                    if (!isCheck) continue;
                    if (!sendPhoto) continue;
                    if (isAlarm && !sendAlarm) continue; //设置不发报警
                    if (!isAlarm && !sendVisit) continue; //设置不发刷卡
                    rs = SendImageMessage(openid, imgfile) & rs;
                }
            } //lock
            return rs;

        }

        public bool SendImageMessage(string openid, string imgfile)
        {
            if (String.IsNullOrEmpty(this.accessToken))
                return false;

            var responseText = MessageHandler.SendImageCustomMessage(this.response.AccessToken.AccessToken, openid, imgfile);
            if (responseText.IsError)
            {
                this.Online = false;
                this.TimerOnline = 11;
                LastError = responseText.ErrInfo.ErrCode.ToString() + "-" + responseText.ErrInfo.ErrMsg;
                return false;
            }
            return true;
        }


     
    }
}
