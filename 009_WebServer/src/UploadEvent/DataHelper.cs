/*
 * Finds photo files under the application's ProjectData folder and returns their bytes or their
 * relative path. Event snapshots live in a per-day Snap subfolder named yyyyMMdd and are matched
 * by file-name prefix. Employee photos are matched by prefix in EmpPhoto.
 */
using System;
using System.Linq;
using System.IO;

namespace UploadEvent
{
    public class DataHelper
    {
        public static byte[] GetEventPhoto(string rpath, DateTime eventTime, string PhotoFileName)
        {
            try
            {
                string strFolder = @"ProjectData\Snap\" + eventTime.ToString("yyyyMMdd") + @"\";
                // Matches files named PhotoFileName, then a dash, then any suffix: abc finds
                // abc-1.jpg. rpath is concatenated directly, so it must end with a separator.
                var imageFile = Directory.GetFiles(rpath + strFolder, PhotoFileName + "-*.*");
                byte[] imageBytes = new byte[0];
                // With several matches only the first is read, and no match gives an empty array.
                // A missing day folder makes GetFiles throw, so null is returned.
                if (imageFile.Count() > 0)
                {
                    string file = imageFile.First();
                    imageBytes = File.ReadAllBytes(file);
                }
                return imageBytes;
            }
            catch
            {
                return null;
            }
        }

        public static string GetEventPhotoPathName(DateTime eventTime, string PhotoFileName)
        {
            try
            {
                // Builds the relative path only; it never checks that the file exists.
                string photoPathName = @"ProjectData\Snap\" + eventTime.ToString("yyyyMMdd") + @"\" + PhotoFileName + ".jpg";
                return photoPathName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取人员头像文件
        /// </summary>
        /// <param name="rpath"></param>
        /// <param name="PhotoFileName"></param>
        /// <returns></returns>
        public static byte[] GetEmployeePhoto(string rpath, string PhotoFileName)
        {
            try
            {
                string strFolder = @"ProjectData\EmpPhoto\";
                // The pattern has no dash, so abc* also matches abcd.jpg. Errors return an empty
                // array here rather than null.
                var imageFile = Directory.GetFiles(rpath + strFolder, PhotoFileName + "*.*");
                byte[] imageBytes = new byte[0];
                if (imageFile.Count() > 0)
                {
                    imageBytes = File.ReadAllBytes(imageFile.First());
                }
                return imageBytes;
            }
            catch
            {
                return new byte[0];
            }
        }
    }
}
