/*
 * Reads and writes LED screen configurations in LedConfig and their placed labels in
 * LedConfigLabel through DBSys. Config writes share one parameter table built by ToArgs. Label
 * reads go through QueryLabels, whose MapOID filter is switched on by any non-null argument.
 * Deleting a configuration first clears its labels through the int overload of DeleteLedConfig,
 * then removes the LedConfig row. Each method hands back DBSys's result directly.
 */
using System.Collections;
using System.Data;

namespace WebServer
{
    /// <summary>
    /// LED屏配置及其标签的数据访问（表 LedConfig、LedConfigLabel）
    /// </summary>
    public class DALLedConfig
    {
        /// <summary>
        /// 所有LED配置
        /// </summary>
        public DataTable QueryAllLedConfig()
        {
            // Returns every column of every LedConfig row, ordered by ID; DBSys substitutes an
            // empty DataTable when the underlying call yields null.
            return DBSys.QueryDataTable("SELECT * FROM LedConfig ORDER BY ID");
        }

        /// <summary>
        /// 单个LED配置
        /// </summary>
        public DataTable QueryOneLedConfig(int id)
        {
            // DBSys turns this Hashtable into SqlParameters by looking up each @name of the SQL
            // under "@ID" or "ID", so the key must match the placeholder.
            Hashtable args = new Hashtable();
            args["ID"] = id;
            return DBSys.QueryDataTable("SELECT * FROM LedConfig WHERE ID=@ID", args);
        }

        /// <summary>
        /// ToArgs also sets ID, but the insert names no ID column, so m.ID is not written.
        /// </summary>
        public bool AddLedConfig(MLedConfig m)
        {
            return DBSys.Execute("INSERT INTO LedConfig(Name,IP,Port,Width,Height,Scale,Type,Enable,JsonData) VALUES(@Name,@IP,@Port,@Width,@Height,@Scale,@Type,@Enable,@JsonData)", ToArgs(m));
        }

        /// <summary>
        /// Rewrites every column from m, including JsonData; null strings in m are stored as empty
        /// strings by ToArgs rather than left unchanged.
        /// </summary>
        public bool UpdateLedConfig(MLedConfig m)
        {
            return DBSys.Execute("UPDATE LedConfig SET Name=@Name,IP=@IP,Port=@Port,Width=@Width,Height=@Height,Scale=@Scale,Type=@Type,Enable=@Enable,JsonData=@JsonData WHERE ID=@ID", ToArgs(m));
        }

        /// <summary>
        /// 删除LED配置及其标签
        /// </summary>
        public bool DeleteLedConfig(MLedConfig m)
        {
            // Labels are removed before the configuration row; this label delete's result is not
            // checked, so the return value reflects only the LedConfig delete.
            DeleteLedConfig(m.ID);
            return DBSys.Execute("DELETE FROM LedConfig WHERE ID=@ID", ToArgs(m));
        }

        /// <summary>
        /// 删除一个LED的所有标签
        /// </summary>
        public bool DeleteLedConfig(int id)
        {
            // Despite its name, this overload touches only LedConfigLabel and matches rows by
            // LedID.
            Hashtable args = new Hashtable();
            args["LedID"] = id;
            return DBSys.Execute("DELETE FROM LedConfigLabel WHERE LedID=@LedID", args);
        }

        /// <summary>
        /// 删除一个LED的一个标签
        /// </summary>
        public bool DeleteLedConfig(int id, string mapOid)
        {
            Hashtable args = new Hashtable();
            args["LedID"] = id;
            // A null mapOid is sent as "", so it matches only labels stored with an empty MapOID.
            args["MapOID"] = APExternal.ToString(mapOid, "");
            return DBSys.Execute("DELETE FROM LedConfigLabel WHERE LedID=@LedID AND MapOID=@MapOID", args);
        }

        /// <summary>
        /// 地图控件（表0：id,Name,MapType）及该LED已配置的标签（表1：MapOID,MoveType,Top,Left,Key...）
        /// </summary>
        public DataSet QueryLedConfigLabel(int id)
        {
            DataSet ds = new DataSet();
            // Table 0 holds every TUserMap row, not just those of this LED. Copy() yields tables
            // with no owning DataSet, because DataSet.Tables.Add throws for a table that already
            // belongs to another DataSet.
            ds.Tables.Add(DBSys.QueryDataTable("SELECT id,Name,MapType FROM TUserMap").Copy());
            // Passing null skips the MapOID filter in QueryLabels, so table 1 holds all labels of
            // the LED.
            ds.Tables.Add(QueryLabels(id, null).Copy());
            return ds;
        }

        /// <summary>
        /// 一个LED的一个标签
        /// </summary>
        public DataTable QueryLedConfigLabel(int id, string MapOID)
        {
            // Unlike the overload above, null is turned into "" here, so the MapOID filter is
            // always applied.
            return QueryLabels(id, APExternal.ToString(MapOID, ""));
        }

        public bool AddLedConfigLabel(MLedConfigLabel m)
        {
            Hashtable args = new Hashtable();
            args["LedID"] = m.LedID;
            args["MapOID"] = APExternal.ToString(m.MapOID, "");
            args["MoveType"] = m.MoveType;
            args["Top"] = m.Top;
            args["Left"] = m.Left;
            args["Key"] = APExternal.ToString(m.Key, "");
            args["Width"] = m.Width;
            args["Height"] = m.Height;
            args["FontSize"] = m.FontSize;
            args["ColWidth"] = APExternal.ToString(m.ColWidth, "");
            args["RowHeight"] = m.RowHeight;
            args["TimeFormat"] = APExternal.ToString(m.TimeFormat, "");
            // top, left and Key are bracketed because they are reserved words in T-SQL; the
            // parameter names need no brackets.
            return DBSys.Execute("INSERT INTO LedConfigLabel(LedID,MapOID,MoveType,[top],[left],[Key],Width,Height,FontSize,ColWidth,RowHeight,TimeFormat) VALUES(@LedID,@MapOID,@MoveType,@Top,@Left,@Key,@Width,@Height,@FontSize,@ColWidth,@RowHeight,@TimeFormat)", args);
        }

        DataTable QueryLabels(int id, string mapOid)
        {
            Hashtable args = new Hashtable();
            args["LedID"] = id;
            // Aliasing [top] and [left] gives the result columns the capitalised names Top and
            // Left, the same names used as insert parameters.
            string sql = "SELECT ID,LedID,MapOID,MoveType,[top] AS [Top],[left] AS [Left],[Key],Width,Height,FontSize,ColWidth,RowHeight,TimeFormat FROM LedConfigLabel WHERE LedID=@LedID";
            // null means all labels of the LED; any string, even "", adds an exact MapOID match.
            if (mapOid != null)
            {
                sql += " AND MapOID=@MapOID";
                args["MapOID"] = mapOid;
            }
            return DBSys.QueryDataTable(sql, args);
        }

        static Hashtable ToArgs(MLedConfig m)
        {
            Hashtable args = new Hashtable();
            args["ID"] = m.ID;
            args["Name"] = APExternal.ToString(m.Name, "");
            args["IP"] = APExternal.ToString(m.IP, "");
            args["Port"] = m.Port;
            args["Width"] = m.Width;
            args["Height"] = m.Height;
            args["Scale"] = m.Scale;
            args["Type"] = m.Type;
            args["Enable"] = m.Enable;
            args["JsonData"] = APExternal.ToString(m.JsonData, "");
            return args;
        }
    }
}
