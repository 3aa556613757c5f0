/*
 * Declares the calls that a video device SDK wrapper provides. login returns a string ID that
 * every later call takes. Snapshot and time calls report success as a bool, pass data through ref
 * or out, and leave the detail to GetLastError. TAPVideo holds one device's online flag.
 */
using System;

namespace VideoAP
{
    /// <summary>
    /// 视频设备SDK接口(海康 VideoHC、大华 ClassVideoDahuaSnap): 登录、抓图、校时
    /// </summary>
    public interface IVideo
    {
        bool GetIsUse();
        void SetIsUse(bool IsUse);
        string login(string IP, int Port, string User, string Password);
        void logout(string loginID);
        bool SnapPictureTemp(string loginID, ref string filename);
        bool SnapPicture(string loginID, ref string filename);
        bool GetSysTime(string loginID, out DateTime time);
        bool SetSysTime(string loginID, DateTime time);
        string GetLastError();
    }

    /// <summary>
    /// 一台视频设备: SDK 的在线状态与抓图文件(按登录号)
    /// </summary>
    public class TAPVideo
    {
        /// <summary>最近一次抓图成功即在线</summary>
        public bool IsVOnline { get; set; }

        /// <summary>某登录号抓图的保存路径(无人设置，为空)</summary>
        public string GetVideoSnapFile(string loginID)
        {
            return "";
        }
    }
}
