/*
 * Reads, writes and deletes employee photo files in the ProjectData/EmpPhoto folder under the
 * application base directory. An employee's file name comes from the in-memory lookup
 * MemoryTBHandle.VEmployee. When GlobalAPConfig.PhotoSource.DataModel.Type is empty or "EmpID", a
 * default column is used; otherwise the column that setting names is used. Reading goes from path
 * to bytes to Base64, each step built on the one before. Saving decodes Base64 or raw bytes into a
 * Bitmap, writes a temporary model.jpg, and compresses that into the final "<name>.jpg". Most
 * methods catch exceptions and return "", false or an empty array.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;

namespace WebServer.GlobalData2
{
    public class EmpPhoto
    {
        /// <summary>
        /// The folder path ends in a slash, so file names are appended directly.
        /// </summary>
        private static string EmpPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/EmpPhoto/";

        /// <summary>
        /// Only the first matching employee is used. Returns "" when nothing matches, the chosen
        /// column is empty, or the lookup throws. Otherwise returns a full path whether or not the
        /// file exists.
        /// </summary>
        private string GetEmpPhotoPath(string likeWhere, ref string photoName)
        {
            try
            {
                string path = "";
                List<Hashtable> data = MemoryTBHandle.VEmployee.GetEmpData(likeWhere);
                if (data != null && data.Count > 0)
                {
                    string PhotoName = "";
                    // An empty or "EmpID" setting reads PhotoName. Any other value names the
                    // column, e.g. a setting "X" reads data[0]["X"].
                    if (GlobalAPConfig.PhotoSource.DataModel.Type == "" || GlobalAPConfig.PhotoSource.DataModel.Type == "EmpID")
                    {
                        PhotoName = data[0]["PhotoName"].ToString();
                    }
                    else
                    {
                        PhotoName = data[0][GlobalAPConfig.PhotoSource.DataModel.Type].ToString();
                    }
                    if (PhotoName == "")
                    {
                        return "";
                    }
                    path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/EmpPhoto/" + PhotoName;
                }
                return path;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns true also when no employee or no file matches, because File.Exists("") is false.
        /// Returns false only when the lookup or the delete throws.
        /// </summary>
        public bool DeletePhotoFile(string likeWhere)
        {
            try
            {
                string path = GetEmpPhotoPath(likeWhere);
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                return true;
            }
            catch
            {
                return false;

            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        public bool DeleteEmpIDPhotoFile(string empid)
        {
            try
            {
                // Returns false when the employee ID is unknown. This method always uses the
                // PhotoName column, whatever the PhotoSource setting is.
                Hashtable emp = MemoryTBHandle.VEmployee.GetEmpDataEmpID(empid);
                if (emp == null || emp.Count == 0)
                {
                    return false;
                }

                string path = EmpPath + emp["PhotoName"].ToString();
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="strPhotoName"></param>
        /// <returns></returns>
        public bool DeletePhotoNamePhotoFile(string strPhotoName)
        {
            try
            {
                // The name is appended exactly as given. Returns true whether or not the file
                // existed.
                string path1 =EmpPath + strPhotoName;
                if (System.IO.File.Exists(path1))
                {
                    //还有文件
                    System.IO.File.Delete(path1);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetEmpPhotoPath(string likeWhere)
        {
            string photo = "";
            return GetEmpPhotoPath(likeWhere, ref photo);
        }

        public byte[] GetEmpPhotoByte(string likeWhere)
        {
            try
            {
                string empid = "";
                string StrPath = GetEmpPhotoPath(likeWhere, ref empid);
                // An empty array means either no path or no file, so GetEmpPhotoBase64 returns ""
                // for a missing photo.
                byte[] img = new byte[0];
                if (StrPath != "")
                {
                    if (System.IO.File.Exists(StrPath))
                    {
                        img = System.IO.File.ReadAllBytes(StrPath);
                    }
                }
                return img;
            }
            catch (Exception)
            {
                return new byte[0];

            }
        }

        public string GetEmpPhotoBase64(string likeWhere)
        {
            try
            {
                byte[] photo = GetEmpPhotoByte(likeWhere);
                // The Base64 of an empty array is "", so a missing photo and a failure give the
                // same result.
                string base64 = System.Convert.ToBase64String(photo);
                return base64;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string GetEmpPhotoNamePath(string photoName)
        {
            try
            {

                // Only joins folder and name; it does not check that the file exists.
                return EmpPath + photoName;
            }
            catch (Exception)
            {
                return "";
            }
        }


        public string GetEmpPhotoBase64Name(string photoName)
        {
            try
            {

                string path = EmpPath + photoName;
                // A missing file is logged with its full path and returns "".
                if (!System.IO.File.Exists(path))
                {
                    PhotoPathLog.SetLog("GetEmpPhotoBase64Name:路径" + path + "不存在");
                    return "";
                }
                byte[] img = System.IO.File.ReadAllBytes(path);
                string base64 = System.Convert.ToBase64String(img);
                return base64;
            }
            catch (Exception ex)
            {
                PhotoPathLog.SetLog("GetEmpPhotoBase64Name:"+ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// 保存员工照片
        /// </summary>
        /// <param name="empid"></param>
        /// <param name="base64"></param>
        /// <param name="emp">如果emp为null表示添加员工</param>
        /// <returns></returns>
        public string SaveEmpPhoto(string empid, string base64, Hashtable emp = null)
        {
            // Strips the png, jpg and jpeg data-URL prefixes. Any other prefix stays in the string
            // and makes FromBase64String throw, and this overload does not catch it.
            base64 = base64.Replace("data:image/png;base64,", "");
            base64 = base64.Replace("data:image/jpg;base64,", "");
            base64 = base64.Replace("data:image/jpeg;base64,", "");
            byte[] src = Convert.FromBase64String(base64);
            return SaveEmpPhoto(empid, src, emp);
        }



        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public string SavePhoto(string photoName, string base64)
        {
            if (string.IsNullOrEmpty(base64))
                return "";
            // code records the last step reached, so the log on failure shows where the save
            // stopped. For example, code=4 means the Bitmap could not be built from the bytes.
            int code = 0;
            try
            {
                byte[] src = Convert.FromBase64String(base64);
                code = 1;
                using (MemoryStream fs = new MemoryStream(src, 0, src.Length))
                {
                    code = 2;
                    fs.Write(src, 0, src.Length);
                    code = 3;
                    string path = EmpPath + photoName;
                    code = 4;
                    System.Drawing.Bitmap pBitmap = new Bitmap(fs);
                    code = 5;
                    // The file is always written as JPEG, whatever extension photoName has. On
                    // success the full path is returned.
                    pBitmap.Save(path, ImageFormat.Jpeg);
                    code = 6;
                    pBitmap.Dispose();
                    code = 7;
                    fs.Close();
                    code = 8;
                    return path;
                }
            }
            catch (Exception ex)
            {
                PhotoPathLog.SetLog(ex.Source + "," + ex.Message + "," + ex.ToString() + ",code=" + code);
            }
            return "";
        }


        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string SaveEmpPhoto(string empid, byte[] data, Hashtable emp = null)
        {
            try
            {
                MemoryStream fs = new MemoryStream(data, 0, data.Length);
                fs.Write(data, 0, data.Length);

                string EmpidFileName = "";
                // When emp is passed, the name comes from empid (default setting) or from emp's
                // configured column. When emp is null, the employee is looked up by empid instead.
                // An unknown empid leaves the name empty: the image is still written and
                // compressed, and the later check returns "".
                if (emp != null)
                {
                    if (GlobalAPConfig.PhotoSource.DataModel.Type == "" || GlobalAPConfig.PhotoSource.DataModel.Type == "EmpID")
                    {
                        EmpidFileName = empid;
                    }
                    else
                    {
                        // Any configured column other than EmpID is read from emp, with "" passed
                        // to APExternal.ToString as its default.
                        EmpidFileName = APExternal.ToString(emp[GlobalAPConfig.PhotoSource.DataModel.Type], "");
                    }
                    if (EmpidFileName == "")
                    {
                        return "";
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(empid))
                    {
                        return "";
                    }
                    //查询员工
                    Hashtable emp2 = MemoryTBHandle.VEmployee.GetEmpDataEmpID(empid);
                    if (emp2 != null && emp2.Count > 0)
                    {
                        if (GlobalAPConfig.PhotoSource.DataModel.Type == "" || GlobalAPConfig.PhotoSource.DataModel.Type == "EmpID")
                        {
                            EmpidFileName = emp2["EmpID"].ToString();
                        }
                        else
                        {
                            EmpidFileName = emp2[GlobalAPConfig.PhotoSource.DataModel.Type].ToString();
                        }
                    }
                }
                // Builds the same folder as EmpPath, but from BaseDirectory.
                string imgDirectory =string.Format("{0}{1}",AppDomain.CurrentDomain.BaseDirectory, "ProjectData/EmpPhoto/");
                // Every save in this overload uses this one model.jpg as the input to compression.
                string tempName = imgDirectory + "model.jpg";
                string Name = imgDirectory + EmpidFileName + ".jpg";

                Bitmap pBitmap = new Bitmap(fs);
                pBitmap.Save(tempName, ImageFormat.Jpeg);
                fs.Close();
                //图片压缩
                ACSWorkerRealName.ImgHandle.CompressImage(tempName, Name, 90, 150, true);

                if (EmpidFileName == "")
                {
                    return "";
                }
                // Returns the file name only, not the full path (unlike SavePhoto), e.g.
                // "E001.jpg" for the name "E001".
                return EmpidFileName + ".jpg";
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
                return "";
            }
        }
    }
}
