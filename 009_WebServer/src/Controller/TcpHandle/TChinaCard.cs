/*
 * Writes an ID card photo payload to a .wlt file named after the card number in the application
 * base directory, then passes that file to the native GetBmp. When GetBmp returns 1, the method
 * returns the base-directory path of the .bmp with the same name; otherwise it returns an empty
 * string.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace WebServer.Controller.TcpHandle
{
    public class TChinaCard
    {
        [DllImport("WltRS.dll")]
        private static extern int GetBmp(string pucPHMsg, int intf);


        //功能：保存身份证照片
        public static string SaveChinaCardPhoto(string CardNo, byte[] value)
        {
            // Payloads shorter than 1000 bytes return an empty string without writing anything.
            if (value.Length < 1000) return "";

            string photoName = CardNo;
            string imageName = photoName + ".bmp";

            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                string fileName = string.Format("{0}{1}", path, photoName + ".wlt");
                // CardNo becomes part of the file name. A value whose path resolves outside the
                // base directory returns an empty string before anything is written.
                if (!IsInsideFolder(path, fileName))
                    return "";
                FileStream fs = File.Create(fileName);
                fs.Write(value, 0, value.Length);
                fs.Close();
                int PHintf = GetBmp(fileName, 2);
                if (PHintf == 1)
                    return path + imageName;
                else
                    return "";
            }
            catch
            {
                return imageName;
            }
        }

        /// <summary>
        /// Resolves both paths to full form and requires the file path to begin with the folder
        /// path, compared without regard to case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            string root = Path.GetFullPath(folder);
            // The added trailing separator stops a sibling such as C:\app2\x from matching the
            // root C:\app.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(fileName);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

    }
}
