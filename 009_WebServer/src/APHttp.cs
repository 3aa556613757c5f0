/*
 * Drives a controller that is reached over HTTP instead of a TCP socket, so socket creation is
 * empty and HasTcpObj reports false. Each door, fire and alarm command becomes one GET to cdor.cgi
 * on port 80 of the controller's IP, with an open code chosen by the command and door; success
 * means an OK status. Door settings go through the packet builder and SendAndReturn, and SetPass
 * only updates the cached controller record.
 */
using AcsSystem;
using AcsTcp;
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace WebServer
{
    public class APHttp : SingleChannelType
    {
        // 请求时的权限认证 
        // HTTP请求权限认证方式：Basic认证(基本认证)/Digest认证(摘要认证) 
        // 两认证的区别：
        // 摘要认证更为安全，因为用户密码没有在网络中传输；
        // 而摘要认证会将原先的用户密码（就是你原先写的用户名和密码），进行MD5信息摘要，变成一个很长的但无法反解的字符串，在网络中传输。
        protected string usr = ConfigurationManager.AppSettings["HttpUser"] ?? "admin";
        /// <summary>
        /// The credentials for the Basic header come from the appSettings keys HttpUser and
        /// HttpPassword, with built-in defaults when a key is missing.
        /// </summary>
        protected string psw = ConfigurationManager.AppSettings["HttpPassword"] ?? "888888";

        public APHttp(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
        }
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
       
        }

        public override bool HasTcpObj()
        {
            return false;
        }
        public override byte GetDoorNumofControl()
        {
            return 1;
        }
        public override byte GetControlType()
        {
            return 16;
        }
        public override byte DoorTZNumOfController()
        {
            return 16;
        }
        public override bool SetDoor(RController Data, RDoor door)
        {
            // Refuses while the channel is busy. Otherwise it builds the cloud door packet and
            // sends it to the serial with a wait value of 100.
            if (IsBusy()) return false;

            pack.SetCloudControl(Data, door);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 100);
        }
        public override bool OpenDoorsLong(RController Data, byte doors)
        {
            bool result = false;
            // Runs the single-door command for doors 0 and 1 with a 10 ms pause between them and
            // ORs the results, so the result is true if either door succeeded.
            for (int i = 0; i < 2; i++)
            {
                result |= OpenDoorLong(Data, (byte)i);
                System.Threading.Thread.Sleep(10);
            }

            return result;
        }
        public override bool CloseDoors(RController Data, byte doors)
        {
            bool result = false;
            // Same pattern as OpenDoorsLong: doors 0 and 1 are tried, and the result is true if
            // either succeeded.
            for (byte i = 0; i < 2; i++)
            {
                result |= CloseDoor(Data, i);
                System.Threading.Thread.Sleep(10);
            }
            return result;
        }
        public override bool LockDoors(RController Data, byte doors, bool Lock)
        {
            bool result = false;
            for (byte i = 0; i < 2; i++)
            {
                result |= LockDoor(Data, i, Lock);
                System.Threading.Thread.Sleep(10);
            }
            return result;
        }
        public override bool Opendoors(RController Data, byte doors)
        {
            bool result = false;
            for (byte i = 0; i < 2; i++)
            {
                result |= Opendoor(Data, i);
                System.Threading.Thread.Sleep(10);
            }
            return result;
        }



        public override bool OpenDoorLong(RController Data, byte Door)
        {
            // c、d
            char c = 'c';
            // Door 1 sends open=d; any other door sends c.
            if (Door == 1) c = 'd';
            return HttpGet(Data, c);
        }
        /// <summary>
        /// Codes are spaced four per door, so door 0 sends 0 and door 1 sends 4.
        /// </summary>
        public override bool Opendoor(RController Data, byte Door)
        {
            // 0、4
            return HttpGet(Data, 4 * Door);
        }
        /// <summary>
        /// Close is the door base plus 1: door 0 sends 1 and door 1 sends 5.
        /// </summary>
        public override bool CloseDoor(RController Data, byte Door)
        {
            // 1、5
            return HttpGet(Data, (4 * Door) + 1);
        }
        public override bool LockDoor(RController Data, byte Door, bool Lock)
        {
            // Lock adds 2 and unlock adds 3 to the door base, so door 1 locked sends 6 and
            // unlocked sends 7.
            int n = 1;
            if (Lock) n = 0;
            // 2、3
            return HttpGet(Data, (4 * Door) + 2 + n);
        }
        public override bool SetFire(RController Data, bool AClose, bool ALong)
        {
            // 8、9
            int n = 8;
            // AClose picks code 9; otherwise the code is 8.
            if (AClose) n = 9;
            return HttpGet(Data, n);
        }
        public override bool SetAlarm(RController Data, bool AClose, bool ALong)
        {
            // a、b
            char c = 'a';
            // AClose picks b; otherwise a is sent.
            if (AClose) c = 'b';
            return HttpGet(Data, c);
        }

        private bool HttpGet(RController Data, object param)
        {
            try
            {
                // param is formatted with its default text, so a char goes in as the letter and an
                // int as its decimal digits.
                string Url = @"http://{0}:80/cdor.cgi?open={1}";
                // 格式化URL
                Url = string.Format(Url, Data.IP, param);

                System.Net.HttpWebRequest request;


                System.Net.HttpWebResponse response = null;
                // 根据URI创建HttpWebRequest对象 
                Uri httpURI = new Uri(Url);
                // 创建HttpWebRequest对象
                System.Net.CredentialCache MyCredentialCache = new System.Net.CredentialCache();
                MyCredentialCache.Add(httpURI, "Basic", new System.Net.NetworkCredential("用户名", "密码"));
                request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(httpURI);
                request.Credentials = MyCredentialCache;
                request.PreAuthenticate = true;
                // 创建HttpWebRequest对象
                request.Method = "GET";

                // 头域信息 
                request.AllowWriteStreamBuffering = false;
                request.SendChunked = false;
                request.KeepAlive = true;
                request.ContentLength = 0;
                // A 1.5-second timeout bounds each command.
                request.Timeout = 1500;
                // 授权验证，Base64加密
                string authInfo = Convert.ToBase64String(new ASCIIEncoding().GetBytes(usr+":"+psw));
                request.Headers.Add("Authorization", "Basic " + authInfo);

                // When the server answered with an error such as 401 or 400, the WebException
                // still carries its response and that status is read below. With no response,
                // reading the status throws, and the outer catch returns false.
                try
                {
                    // 获得HttpWebResponse对象
                    response = (System.Net.HttpWebResponse)request.GetResponse();
                }
                catch (System.Net.WebException e)
                {
                    // 如果未授权返回401，或者命令参数下发错误返回400
                    response = (System.Net.HttpWebResponse)e.Response;
                    APExternal.Error("APHttp", "Tcp", "HttpGet", e.StackTrace);
                }

                // 返回Http响应状态
                System.Net.HttpStatusCode statusCode = response.StatusCode;
                response.Close();

                // Only status 200 counts as success.
                return statusCode.ToString() == "OK";
            }
            catch (System.Exception ex)
            {
                WebSocketLog.SetLog("APHttp.HttpGet:" + ex.Message);

                return false;
            }
        }

        public override bool SetPass(string serial, byte Door, byte Reader, bool Pass, byte all = 0, byte Groups = 0)
        {
            // Only sets IsLimitEmpNum on the cached controller found by serial, and always returns
            // true.
            APControl memory = mediator.GetControlBySerial(serial);
            memory.Data.IsLimitEmpNum = Pass;

            return true;
        }
    }
}
