/*
 * Connects to video devices through NetSDK to log in, read and correct the device clock, take
 * snapshots, record a few seconds of live video and convert a recorded stream to AVI. The
 * constructor initialises the SDK with a disconnect callback and registers SnapRev as the snapshot
 * receiver. SnapPicture and SnapPictureTemp each re-register their own receiver before asking for
 * a snapshot. The image then arrives later on the SDK callback, and SaveSnap writes it either to
 * the path TAPVideo gives for the login ID or to the path held in SnapFile. Login IDs travel as
 * strings and are parsed back to int for every SDK call.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using NetSDK;
using WebServer;

namespace VideoAP
{
    public class ClassVideoDahuaSnap: IVideo
    {
        /// <summary>
        /// Filled by the out parameter of NETLogin and overwritten by each login on this instance.
        /// </summary>
        private NET_DEVICEINFO deviceInfo = new NET_DEVICEINFO();
        /// <summary>
        /// Channel, mode and serial are all set to 0 in the constructor, and both snapshot methods
        /// send this same request.
        /// </summary>
        private SNAP_PARAMS snapparams = new SNAP_PARAMS();
        private bool isUse = false;
        public bool GetIsUse()
        {
            return isUse;
        }
        public void SetIsUse(bool IsUse)
        {
            isUse = IsUse;
        }
        /// <summary>
        /// The SDK callbacks are held in fields so the delegates stay reachable while native code
        /// keeps pointers to them.
        /// </summary>
        private NetSDK.fSnapRev m_SnapRecv;
        private NetSDK.fSnapRev m_SnapRecv2;
        private NetSDK.fDisConnect disConnect;
        /// <summary>
        /// Target path for SnapRev2. It is read when the image arrives, not when it is requested,
        /// so it holds whatever the latest SnapPictureTemp call stored.
        /// </summary>
        string SnapFile;
        private TAPVideo APVideo;
        public ClassVideoDahuaSnap(TAPVideo aPVideo)
        {
            APVideo = aPVideo;
            this.snapparams.Channel = 0;
            this.snapparams.mode = 0;
            this.snapparams.CmdSerial = 0;
            // The delegates are created before NETInit and NETSetSnapRevCallBack because those
            // calls take them as arguments.
            disConnect = new NetSDK.fDisConnect(DisConnectEvent);
            m_SnapRecv = new NetSDK.fSnapRev(this.SnapRev);
            m_SnapRecv2 = new NetSDK.fSnapRev(this.SnapRev2);
            
           ConvertCallback = new NetSDK.AVIConvertCallback(AviCBFunc);
            NetSDK.NETClient.NETInit(disConnect, IntPtr.Zero);

            NetSDK.NETClient.NETSetSnapRevCallBack(m_SnapRecv, 0);
        }

        /// <summary>
        /// Returns the SDK login handle as a string, or "0" if the SDK call throws. The SDK error
        /// code in nError is not passed back.
        /// </summary>
        public string login(string IP, int Port, string User, string Password)
        {
            int loginID = 0;
            try
            {
                int nError = 0;
                loginID = NetSDK.NETClient.NETLogin(IP, (ushort) Port, User, Password, out deviceInfo, out nError);
            }
            catch (System.Exception)
            {
                return "0";
            }
            return loginID.ToString();
        }
        public bool SetSysTime(string loginID, DateTime time)
        {
            // There is no try here, unlike GetSysTime, so a non-numeric loginID throws
            // FormatException to the caller.
            return NetSDK.NETClient.NETSetupDeviceTime(int.Parse(loginID), time);
        }
        public bool GetSysTime(string loginID, out DateTime time)
        {
            // If the query fails, the out value stays at local now and false is returned.
            time = DateTime.Now;
            try
            {
                bool r = NetSDK.NETClient.NETQueryDeviceTime(int.Parse(loginID), ref time, 200);
                if (r)
                    if (Math.Abs((DateTime.Now - time).TotalSeconds) >= 20)
                    {
                        NetSDK.NETClient.NETSetupDeviceTime(int.Parse(loginID), DateTime.Now);
                    }
                return r;
            }
            catch 
            {
                return false;
            }
        }
        /// <summary>
        /// Receiver used after SnapPicture. It asks TAPVideo for the target path by login ID each
        /// time an image arrives.
        /// </summary>
        private void SnapRev(int lLoginID, IntPtr pBuf, uint RevLen, uint EncodeType, uint CmdSerial, uint dwUser)
        {
            string vFile = APVideo.GetVideoSnapFile(lLoginID.ToString());
            SaveSnap(vFile, RevLen, pBuf);
        }
        private void SnapRev2(int lLoginID, IntPtr pBuf, uint RevLen, uint EncodeType, uint CmdSerial, uint dwUser)
        {
            string vFile = this.SnapFile;
            SaveSnap(vFile, RevLen, pBuf);
        }
        /// <summary>
        /// Copies RevLen bytes out of the SDK-owned buffer into a managed array, then creates or
        /// overwrites vFile with them. File errors are logged and swallowed. With RevLen 0 the
        /// result is an empty file.
        /// </summary>
        private void SaveSnap(string vFile, uint RevLen, IntPtr pBuf)
        {
            if (string.IsNullOrEmpty(vFile))
            {
                WebServerLog.SetLog("dahuaSaveSnap:路径为空");
                return;
            }

            byte[] bufSnapPicture = new byte[RevLen];
            System.Runtime.InteropServices.Marshal.Copy(pBuf, bufSnapPicture, 0, (int)RevLen);
            try
            {
                using (System.IO.FileStream fs = System.IO.File.Create(vFile))
                {
                    WebServerLog.SetLog("dahuaSaveSnap路径:" + vFile + " 字节长度："+ bufSnapPicture.Length.ToString()); 
                    fs.Write(bufSnapPicture, 0, (int)RevLen);
                    fs.Close();
                    WebServerLog.SetLog("dahuaSaveSnap:执行保存完成"); 
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("dahuaSaveSnap" + ex.Message); 
            }
            return;
        }
        /// <summary>
        /// Only reports whether the SDK accepted the request. The file is written later by SnapRev2
        /// to the path stored here. On failure the caller's filename is cleared, and on success the
        /// device is marked online.
        /// </summary>
        public bool SnapPictureTemp(string loginID, ref string filename)
        {
            WebServerLog.SetLog("SnapPictureTemp:1");
            this.SnapFile = filename;
           NetSDK.NETClient.NETSetSnapRevCallBack(m_SnapRecv2, 0);
            bool result = NetSDK.NETClient.NETSnapPicture(int.Parse(loginID), snapparams);
            if (result)
            {
                this.APVideo.IsVOnline = true;
            }
            if (!result) filename = "";
            return result;
        }
        public bool SnapPicture(string loginID, ref string filename)
        {
            // Switches the shared receiver back to SnapRev. On success the file path comes from
            // TAPVideo.GetVideoSnapFile, and filename is only cleared on failure.
            NetSDK.NETClient.NETSetSnapRevCallBack(m_SnapRecv, 0);
            bool result = NetSDK.NETClient.NETSnapPicture(int.Parse(loginID), snapparams);
            if (result)
            {
                this.APVideo.IsVOnline = true;
            }
            if (!result) filename = "";
            return result;
        }
        public string GetLastError()
        {
            String err = "Code:errcode;\nDescription:errmSG.";
            // The template string is passed to the SDK's last-operation info, and its formatted
            // text is returned.
            return NETClient.LastOperationInfo.ToString(err);
        }
        public void logout(string lgid)
        {
            // This first parse sits outside the try, so a non-numeric ID throws here. IDs of 0 or
            // less are ignored, and errors from the logout call itself are swallowed.
            if (int.Parse(lgid) <= 0) return;
            try
            {
                bool flag = NetSDK.NETClient.NETLogout(int.Parse(lgid));
            }
            catch
            {
            }
        }
        public int RecordToFile(int loginID, string fileName)
        {
            // Opens channel 0 live video, saves it to fileName for 5 seconds while blocking the
            // calling thread, then stops saving and playback. Returns the already stopped play
            // handle, or 0 when the data callback cannot be set.
            int rPlay = NetSDK.NETClient.NETRealPlay(loginID, 0, IntPtr.Zero);
            cbRealData = new NetSDK.fRealDataCallBack(this.cbRealDataFun);
            if (!NetSDK.NETClient.NETSetRealDataCallBack(rPlay, cbRealData, IntPtr.Zero)) return 0;
            NetSDK.NETClient.NETStartSaveRealData(rPlay, fileName);
            System.Threading.Thread.Sleep(5000);
            NetSDK.NETClient.NETStopSaveRealData(rPlay);
            NetSDK.NETClient.NETStopRealPlay(rPlay);
            return rPlay;
        }
        private void cbRealDataFun(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser)
        {
        }
        NetSDK.fRealDataCallBack cbRealData;
        NetSDK.AVIConvertCallback ConvertCallback;

         /// <summary>
         /// Continues conversion only for media change types 1 and 2. For any other type,
         /// pbIfContinue stays false.
         /// </summary>
         private static void AviCBFunc(int nPort, int lMediaChangeType, IntPtr pUserData, ref bool pbIfContinue, ref string sNewFileName)
        {
            pbIfContinue = false;
            sNewFileName = "25874.avi";
            switch (lMediaChangeType)
            {
                case 1:
                case 2:
                    pbIfContinue = true;
                    sNewFileName = "25874.avi";
                    break;
            }
        }
        private bool StartConvert(string filename)
        {
            // Works on player port 0. Each step must succeed before the next one runs. If the AVI
            // conversion itself fails to start, the stream that was opened and started is stopped
            // and closed.
            bool bRet = NetSDK.NETClient.PLAYSetStreamOpenMode(0, 1);
            if (!bRet) return false;
            bRet = NetSDK.NETClient.PLAYOpenStream(0, IntPtr.Zero, 0, 512000);
            if (!bRet) return false;
            bRet = NetSDK.NETClient.PLAYPlay(0, IntPtr.Zero);
            if (!bRet) return false;
            bool bl = NetSDK.NETClient.PLAYStartAVIConvert(0, filename, null, IntPtr.Zero);
            if (!bl)
            {
                NetSDK.NETClient.PLAYStop(0);
                NetSDK.NETClient.PLAYCloseStream(0);
                return false;
            }
            return true;
        }
        private void StopConvert()
        {
            // Tears down in the reverse order of StartConvert.
            NetSDK.NETClient.PLAYStopAVIConvert(0);
            NetSDK.NETClient.PLAYStop(0);
            NetSDK.NETClient.PLAYCloseStream(0);
        }
        private void DisConnectEvent(int lLoginID, StringBuilder pchDVRIP, int nDVRPort, IntPtr dwUser)
        {
        }
        public void AviConvert(string filename)
        {
            // The output is the input name with ".avi" appended. Nothing is done if any start step
            // fails.
            if (!StartConvert(filename + ".avi")) return;

            FileStream fs = File.OpenRead(filename);
            StreamReader sr = new StreamReader(fs);

            int pos = 0;
            const int recycle = 8192;
            char[] buffer = new char[recycle];
            byte[] convertBuffer = new byte[recycle];

            while (true)
            {
                int read = fs.Read(convertBuffer, 0, recycle);
                if (read <= 0)
                {
                    break;
                }

                while (!NetSDK.NETClient.PLAYInputData(0, convertBuffer, (uint)read)) System.Threading.Thread.Sleep(10);
                pos += read;
            }

            // Polls every 5 ms until both the player buffer and the source buffer report nothing
            // left, so conversion is only stopped after all fed data has been processed.
            while (NetSDK.NETClient.PLAYGetBufferValue(0, 3) + NetSDK.NETClient.PLAYGetSourceBufferRemain(0) > 0)
            {
                System.Threading.Thread.Sleep(5);
            }

            StopConvert();
        }
     
    }
}
