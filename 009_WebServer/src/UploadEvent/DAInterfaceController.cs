/*
 * Loads every row of the VHardware view into a DataTable, aliasing TYPE as ControlType and
 * converting Enable to VARCHAR text.
 */
using System.Data;
using System.Data.SqlClient;

namespace UploadEvent
{
    public class DAInterfaceController
    {
        public DataTable QueryController()
        {
            string strSql = "SELECT v.ControlID, v.[Name], v.Serial,v.DoorID, v.DoorAddress, v.DoorName,v.[TYPE] AS ControlType,CONVERT(VARCHAR,v.[Enable]) as Enable FROM VHardware v";
            DataTable dt = SQLHelper.QueryDataTable(strSql);
            return dt;
        }
    }
}
