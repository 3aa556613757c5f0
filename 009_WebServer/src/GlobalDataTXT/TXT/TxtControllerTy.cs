/*
 * Loads the texts for supported controller types from ControllerTy.txt in the en-US or zh-CN
 * folder of the base directory, using the ESD subfolder when IsESD is 1. The file is decoded with
 * APExternal.Decode into a list of Hashtables, and each text is stored under its integer id.
 * Loading runs in the constructor, and GetData returns the filled table.
 */
using System;
using System.Collections;
using System.IO;

namespace WebServer.GlobalDataTXT.TXT
{
    public class TxtControllerTy
    {
        private Hashtable data = new Hashtable();
        public TxtControllerTy()
        {
            Load();
        }
        public void Load()
        {
            string language = (AcsSystem.GlobalAPConfig.Lan.DataModel.Lan == "en-US" ? "en-US" : "zh-CN");
            string xFolder = "";
            if (AcsSystem.GlobalAPConfig.IsESD.DataModel.IsESD == 1)
            {//ESD
                xFolder = "/ESD";
            }
            // The read sits outside the try, so a missing file throws from the constructor.
            string txt = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + language + "/TXT" + xFolder + "/ControllerTy.txt");
            if (string.IsNullOrEmpty(txt))
            {
                WebServerLog.SetLog("TxtControllerTy:ret为null");
                return;
            }
            try
            {
                ArrayList arrayList = APExternal.Decode(txt) as ArrayList;
                foreach (Hashtable q in arrayList)
                {
                    // A repeated id keeps the text of the later entry.
                    data[APExternal.ToInt(q["id"], 0)] = q["text"].ToString();
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
            }
        }
        public Hashtable GetData()
        {
            return data;
        }
    }

}
