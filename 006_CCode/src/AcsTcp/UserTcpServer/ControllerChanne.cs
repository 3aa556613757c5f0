/*
 * Maps controller connections in two static dictionaries. A new channel is first stored under a
 * temporary uuid. AddSerialChanne moves it to the serial-keyed map once the controller's serial is
 * known and also sets that serial on the channel. SendData looks up the serial and delegates to
 * that channel's SendData, returning false when no channel is registered under it.
 */
using DotNetty.Buffers;
using DotNetty.Transport.Channels;
using System;
using System.Collections.Generic;
using System.Net.Sockets;


namespace DotNettyServer
{
    internal class TCPChanne
    {
        // 序号-控制器通道
        private static System.Collections.Generic.
            Dictionary<string, ControllerChanne> serialChanneList;
        // 唯一序号-控制器通道
        private static System.Collections.Generic.
        Dictionary<string, ControllerChanne> uuidChanneList;
        static TCPChanne()
        {
            // 传感器通道初始化

            serialChanneList = new System.Collections.Generic.
            Dictionary<string, ControllerChanne>();
            // 临时通道
            uuidChanneList = new System.Collections.Generic.
             Dictionary<string, ControllerChanne>();
        }

        static void TaskDeleteChanne()
        {

        }
        // 添加临时通道
        public static void AddUUIDChanne(ControllerChanne controllerChanne,
            string uuid)
        {
            try
            {
                lock (uuidChanneList)
                {
                    // The indexer overwrites an existing entry with the same uuid instead of
                    // throwing, so the latest channel wins.
                    uuidChanneList[uuid] = controllerChanne;
                }
            }
            catch (Exception)
            {
          
            }
           
        }
        // 添加序号通道
        public static void AddSerialChanne(string uuid,string serial)
        {
            try
            {
                // The serial-map lock is taken while the uuid-map lock is held, so code that takes
                // both locks should take them in this order.
                lock (uuidChanneList)
                {
                    if (uuidChanneList.ContainsKey(uuid))
                    {
                        ControllerChanne cc = uuidChanneList[uuid];
                        // 添加序号
                        cc.SetSerial(serial);
                        lock (serialChanneList)
                        {
                            serialChanneList[serial] = cc;
                        }
                        // Removing the uuid entry after promotion means each temporary channel
                        // moves at most once; an unknown uuid is ignored.
                        uuidChanneList.Remove(uuid);
                    }
                }
               
            }
            catch (Exception)
            {
       
            }
           
        }

        public static bool SendData(string serial, byte[] data,bool fisWaiting=true)
        {
            if (serialChanneList.ContainsKey(serial))
            {
                return serialChanneList[serial].SendData(data, fisWaiting);
                
            }
            else
            {
                return false;
            }
        }
        public static void ClearWait(string serial)
        {
        }

        public static void DeleteChanne(string serial)
        {
        }
    }
}
