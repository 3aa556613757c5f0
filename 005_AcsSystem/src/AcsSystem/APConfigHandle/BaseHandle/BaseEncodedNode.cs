/*
 * Turns the two numeric codes of the "BaseEncoded" node into Encoding objects through one code
 * table. DownloadNameEncoded sets both encoding and Utf8Encoding, and ApiEncoded sets ApiEncoded.
 * Unlike the other nodes, it fills the fields of the existing model instead of replacing the model
 * through Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;
using System.Text;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class BaseEncodedNode : APConfigBase
    {
        protected override void LoadData()
        {
            Load();
        }

        public MBaseEncoded DataModel = new MBaseEncoded ();

        public BaseEncodedNode()
        {
            NodeName = "BaseEncoded";
            // The defaults give UTF-8 for the API (code 5) and Encoding.Default for download names
            // (code 0).
            defaultNodeData["ApiEncoded"]   ="5";
            defaultNodeData["DownloadNameEncoded"] = "0";
            LoadData(); 
        }

        private void Load()
        {
            // This local shadows the DataModel field; the field is written through this.
            var DataModel = GetData();
            if (DataModel != null)
            {
                // Both keys exist after GetData's default fill, but a non-numeric value makes
                // int.Parse throw out of the constructor.
                int DownloadName = int.Parse(DataModel["DownloadNameEncoded"].ToString()); ;
                int Api = int.Parse(DataModel["ApiEncoded"].ToString()); ;

                // Codes: 0 Default, 1 GBK, 2 GB2312, 3 ASCII, 4 Unicode (UTF-16 little-endian), 5
                // UTF-8, 6 UTF-16, 7 Big5; any other code falls back to Default. Both fields
                // always get the same encoding, whatever Utf8Encoding's name suggests.
                switch (DownloadName)
                {
                    case 0:
                        this.DataModel.encoding = Encoding.Default;
                        this.DataModel.Utf8Encoding = Encoding.Default;
                        break;
                    case 1:
                        this.DataModel.encoding = Encoding.GetEncoding("GBK");
                        this.DataModel.Utf8Encoding = Encoding.GetEncoding("GBK");
                        break;
                    case 2:
                        this.DataModel.encoding = Encoding.GetEncoding("GB2312");
                        this.DataModel.Utf8Encoding = Encoding.GetEncoding("GB2312");
                        break;
                    case 3:
                        this.DataModel.encoding = Encoding.ASCII;
                        this.DataModel.Utf8Encoding = Encoding.ASCII;
                        break;
                    case 4:
                        this.DataModel.encoding = Encoding.Unicode;
                        this.DataModel.Utf8Encoding = Encoding.Unicode;
                        break;
                    case 5:
                        this.DataModel.encoding = Encoding.GetEncoding("UTF-8");
                        this.DataModel.Utf8Encoding = Encoding.GetEncoding("UTF-8");
                        break;
                    case 6:
                        this.DataModel.encoding = Encoding.GetEncoding("UTF-16");
                        this.DataModel.Utf8Encoding = Encoding.GetEncoding("UTF-16");
                        break;
                    case 7:
                        this.DataModel.encoding = Encoding.GetEncoding("Big5");
                        this.DataModel.Utf8Encoding = Encoding.GetEncoding("Big5");
                        break;
                    default:
                        this.DataModel.encoding = Encoding.Default;
                        this.DataModel.Utf8Encoding = Encoding.Default;
                        break;
                }

                this.DataModel.ApiEncoded = GetEncoding(Api);

            }
        }


        /// <summary>
        /// Uses the same code table as the switch in Load, so keep the two in step when adding a
        /// code. For example, 7 gives Big5 and 9 gives Encoding.Default.
        /// </summary>
        private Encoding GetEncoding(int type)
        {
            switch (type)
            {
                case 0:
                    return Encoding.Default;

                case 1:
                    return Encoding.GetEncoding("GBK");

                case 2:
                    return Encoding.GetEncoding("GB2312");

                case 3:
                    return Encoding.ASCII;

                case 4:
                    return Encoding.Unicode;

                case 5:
                    return Encoding.GetEncoding("UTF-8");

                case 6:
                    return Encoding.GetEncoding("UTF-16");

                case 7:
                    return Encoding.GetEncoding("Big5");

                default:
                    return Encoding.Default;
            }

          }

    }
}
