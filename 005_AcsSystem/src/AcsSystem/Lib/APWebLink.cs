/*
 * Keeps named web links in the static allWeb list, shared by every instance, and persists it as
 * JSON in INI/WebLink.txt. LoadWebLink replaces the list from the file, and each SaveWebLink
 * rewrites the whole file from memory. Calling Save before Load therefore overwrites the stored
 * links with whatever the list holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace AcsSystem
{
    public class APWebLink
    {
        private string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "INI/WebLink.txt";

        /// <summary>
        /// Each entry is a Hashtable with Name and Link keys.
        /// </summary>
        public static List<Hashtable> allWeb = new List<Hashtable>();
        #region 保存web链接
        /// <summary>
        /// 保存web链接
        /// </summary>
        public bool SaveWebLink(string name,string link)
        {
            try
            {
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }
                if (allWeb != null)
                {
                    foreach (Hashtable ht in allWeb)
                    {
                        if (ht["Name"].ToString() == name)
                        {
                            ht["Link"] = link;
                            string jsonTxt = APJson.Encode(allWeb);
                            APFile.Write(path,jsonTxt);
                            return true;
                        }
                    }
                    Hashtable hts=new Hashtable();
                    hts["Name"]=name;
                    hts["Link"]=link;
                    allWeb.Add(hts);

                    string TxtjsonTxt = APJson.Encode(allWeb);
                    APFile.Write(path, TxtjsonTxt);
                    return true;
                }
                
            }
            catch (Exception ex)
            {
                APConfigLog.SetLog("保存自定义网站出错：" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 保存web链接
        /// </summary>
        public bool SaveWebLink()
        {
            try
            {
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }
                if (allWeb != null)
                {
                     var jsonTxt = APJson.Encode(allWeb);
                            APFile.Write(path, jsonTxt);
                            return true;
                }

            }
            catch (Exception ex)
            {
                APConfigLog.SetLog("保存自定义网站出错：" + ex.Message);
            }
            return false;
        }
        #endregion

        #region 读取web链接
        /// <summary>
        /// 读取web链接
        /// </summary>
        public void LoadWebLink()
        {
            try
            {
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }
              allWeb=  APJson.JsonToModel<List<Hashtable>>(APFile.Read(path));
              if (allWeb == null)
              {
                  allWeb = new List<Hashtable>();
              }
            }
            catch (Exception ex)
            {
                APConfigLog.SetLog("读取自定义网站出错：" + ex.Message);
            }
        }

        #endregion
    }
}
