/*
 * Reads controller rows from the database, and queues or reads pulled commands. DAControl returns
 * controller and controller-view rows as DataTables for the distribution code. DADistribute passes
 * each MPullCmd to a stored procedure and reads commands from TPullCmd; the pending queries select
 * rows whose Result is null.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using AcsSystem;
using NorleVo;
using System.Data.SqlClient;

namespace WebServer.ControllerDistribute
{
    /// <summary>
    /// 人员指令下发数据操作
    /// </summary>
    public class DAControl
    {
        /// <summary>
        /// 查询人员权限下面所有控制期
        /// </summary>
        /// <returns></returns>
        public DataTable QueryAllControlList()
        {
            string strSql = "SELECT * FROM TControl";
            return APSystem.DataSetToDataTable(SQLHelper.Query(strSql));
        }

        /// <summary>
        /// 查询允许下发指令的控制期
        /// </summary>
        /// <returns></returns>
        public DataTable QueryAllPullControlList()
        {
            // Only controllers flagged both IsPullCmd=1 and Enable=1.
            string strSql = "SELECT * FROM TControl where IsPullCmd=1 and Enable=1";
            return APSystem.DataSetToDataTable(SQLHelper.Query(strSql));
        }

        /// <summary>
        /// 查询人员权限下面所有控制期
        /// </summary>
        /// <param name="ControlID"></param>
        /// <returns></returns>
        public DataTable QueryControl(string ControlID)
        {
            string strSql = "SELECT * FROM TControl where ControlID=@ControlID";
            Hashtable table = new Hashtable();
            table["ControlID"] = ControlID;
            // ControlID is bound as a parameter rather than concatenated into the SQL.
            return APSystem.ToDataTable(SQLHelper.QueryDataTable(strSql, table));
        }

        /// <summary>
        /// 按序列号查询控制期
        /// </summary>
        /// <param name="Serial"></param>
        /// <returns></returns>
        public DataTable QuerySerialControl(string Serial)
        {
            string strSql = "SELECT * FROM TControl where Serial=@Serial";
            Hashtable table = new Hashtable();
            table["Serial"] = Serial;
            return APSystem.ToDataTable(SQLHelper.QueryDataTable(strSql, table));
        }

        /// <summary>
        /// 查询TPullEmpControl 获取没有下载的人员
        /// </summary>
        /// <returns></returns>
        public DataTable QueryVPullEmpControl()
        {
            // Only view rows with IsPullCmd=1. The card-status code filters these rows further by
            // Serial, Group and Type.
            string strSql = "SELECT * FROM VPullEmpControl WHERE IsPullCmd=1";
            return APSystem.ToDataTable(SQLHelper.QueryDataTable(strSql));
        }

        /// <summary>
        /// 查询TPullEmpControl 获取没有非人脸控制器
        /// </summary>
        /// <returns></returns>
        public DataSet QueryVPullEmpControlFace()
        {
            // Leaves out rows of Type 20 only. The caller gets a DataSet, not a DataTable.
            string strSql = "SELECT * FROM VPullEmpControl WHERE [Type]<>20";
            return SQLHelper.Query(strSql);
        }


        /// <summary>
        /// 根据控制器ID获取在同一个组中的控制器ID
        /// </summary>
        /// <param name="strControlID"></param>
        /// <returns></returns>
        public DataTable QuerySyncControl(string strControlID)
        {
            // Finds other controllers that share any group the given controller has in TDoorTime
            // rows with Item=0. The given controller is left out and duplicates are removed.
            string strSql = "SELECT distinct tt.ControlID FROM TDoorTime tt WHERE tt.[Group] IN(SELECT [Group] FROM TDoorTime WHERE ControlID=@ControlID AND Item=0) AND ControlID<>@ControlID";
            Hashtable table = new Hashtable();
            table["ControlID"] = strControlID;
            return APSystem.ToDataTable(SQLHelper.QueryDataTable(strSql, table));
        }

        /// <summary>
        /// 按照组ID查询，所有的控制器ID
        /// </summary>
        /// <param name="strControlID"></param>
        /// <returns></returns>
        public DataTable QuerySyncControl2(string strControlID)
        {
            // Same idea on TControl.Group: other controllers in the given controller's group,
            // leaving out group 0. A controller whose Group is 0 therefore gets an empty result.
            string strSql = "SELECT distinct tt.ControlID FROM TControl tt WHERE tt.[Group] IN(SELECT [Group] FROM TControl WHERE ControlID=@ControlID) AND ControlID<>@ControlID AND [Group]<>0";
            Hashtable table = new Hashtable();
            table["ControlID"] = strControlID;
            return APSystem.ToDataTable(SQLHelper.QueryDataTable(strSql, table));
        }

    }

    /// <summary>
    /// 指令下发
    /// </summary>
    public class DADistribute
    {
        /// <summary>
        /// 添加命令到下发列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool AddDistribute(MPullCmd data)
        {
            // Values are assigned by array index below, so the order of this array matters. CmdHex
            // is limited to 2048 characters, which is 1024 command bytes at two hex digits each.
            SqlParameter[] parameters = {
                new SqlParameter("@EmployeeID", SqlDbType.Int),
				new SqlParameter("@ControlID",SqlDbType.Int),
				new SqlParameter("@DoorAddress",SqlDbType.Int),
				new SqlParameter("@DataIndex", SqlDbType.Int),
				new SqlParameter("@Command",SqlDbType.Int),
				new SqlParameter("@Priority", SqlDbType.Int),
				new SqlParameter("@CmdHex",SqlDbType.VarChar,2048)};
            parameters[0].Value = data.EmployeeID;
            parameters[1].Value = data.ControlID;
            parameters[2].Value = data.DoorAddress;
            parameters[3].Value = data.DataIndex;
            parameters[4].Value = data.Command;
            parameters[5].Value = data.Priority;
            parameters[6].Value = data.CmdHex;
            int result = 0;
            // Returns true only when the procedure's return count is above zero.
            return SQLHelper.RunProcedure("Pull_AddEmpCtrl", parameters, out result) > 0;
        }

        /// <summary>
        /// 查询待下发命令列表,取前100条数据返回
        /// </summary>
        /// <returns></returns>
        public DataTable QueryDistribute()
        {
            SqlParameter[] parameters = {
            };

            // Calls the procedure with an empty parameter list.
            return APSystem.DataSetToDataTable(SQLHelper.RunProcedure("QueryVScanPullCmd", parameters, "QueryVScanPullCmd"));
        }

        /// <summary>
        /// 查询是否有待下发命令,取1条数据返回
        /// </summary>
        /// <returns></returns>
        public DataTable IsQueryDistribute()
        {
            // Any row with a null Result means at least one pending command exists.
            string sql = "SELECT top 1 * FROM TPullCmd tc WHERE tc.Result IS NULL";
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 按控制器查询待下发命令列表
        /// </summary>
        /// <param name="ControlID"></param>
        /// <returns></returns>
        public DataTable QueryDistribute(string ControlID)
        {
            int intControlID = 0;
            // A non-numeric ID parses to 0, and only the parsed integer's digits are put into the
            // SQL string.
            int.TryParse(ControlID, out intControlID);
            // Up to 100 pending commands for one controller, oldest ID first.
            string sql = "SELECT top 100 * FROM TPullCmd tc WHERE tc.ControlID=" + intControlID.ToString() + " and tc.Result IS NULL ORDER BY tc.ID";
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 按控制器查询待下发命令列表（单条数据）
        /// </summary>
        /// <param name="ControlID"></param>
        /// <returns></returns>
        public DataTable QueryDistribute(int ControlID)
        {
            // The single oldest pending command for the controller, or an empty table.
            string sql = "SELECT top 1 * FROM TPullCmd tc WHERE tc.ControlID=" + ControlID.ToString() + " and tc.Result IS NULL ORDER BY tc.ID";
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 删除命令
        /// </summary>
        /// <param name="strID"></param>
        public bool DeleteDistribute(string strID)
        {
            SqlParameter[] parameters = { 
				new SqlParameter("@IDStr",SqlDbType.NVarChar,4000)
			};
            // The ID list goes to the procedure as one string of up to 4000 characters.
            parameters[0].Value = strID;

            int result = 0;
            return SQLHelper.RunProcedure("Pull_CmdDel", parameters, out result) > 0;
        }
    }

    /// <summary>
    /// 控制器实体模型
    /// </summary>
    public class MControl
    {

    }
}
