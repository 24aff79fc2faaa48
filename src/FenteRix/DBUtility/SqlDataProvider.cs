/*
 * Reads and writes the SystemSet settings table and the menu table. The menu table's name comes
 * from the mainMenu configuration entry. Every statement goes through SQLCommon, so reads return
 * null on SQL errors while writes throw.
 */
using System.Data;

namespace DBUtility
{
    /// <summary>
    /// 系统设置与菜单的数据访问
    /// </summary>
    public static class SqlDataProvider
    {
        /// <summary>
        /// 按名称和类型保存一项系统设置
        /// </summary>
        public static void InsertOrUpdateSystemSet(string name, string value, string type)
        {
            // ON CONFLICT (名称, 类型) needs a unique index on those two columns. With it, an existing
            // name and type pair has only its value replaced instead of gaining a second row.
            SQLCommon.ExecuteSQL("insert into SystemSet (名称, value, 类型) values (@p0, @p1, @p2) on conflict (名称, 类型) do update set value = excluded.value", name, value, type);
        }

        public static DataSet GetAllSystemValue()
        {
            // Program stores this result in SystemCodeInfo.SysinfoDs at startup; a null result
            // leaves every setting reading as "".
            return SQLCommon.DataSetSQL("select * from SystemSet");
        }

        /// <summary>
        /// 某菜单下的子菜单，HASCHILD为其子菜单数
        /// </summary>
        public static DataSet GetmainMenu_leaf_Setting(string fatherGuid)
        {
            // HASCHILD counts the rows whose Father_GUID equals this row's GUID, and it comes back
            // as text such as "0". Rows described as '本地程序' are left out. The rest are ordered by
            // SerNum.
            return SQLCommon.DataSetSQL("select a.*,( (SELECT count(GUID) FROM " + GetSetting.mainMenu + " WHERE Father_GUID = a.GUID)) AS HASCHILD from " + GetSetting.mainMenu + " a where Father_GUID=@p0 and 说明 <> '本地程序' order by SerNum", fatherGuid);
        }

        public static bool AddMenu(string father, string guid, string name, string url, string image, int enabled, int functionCode, string functionSysCode, int serNum)
        {
            string[] columns = { "Father_GUID", "GUID", "说明", "url", "image", "enabled", "FunctionCode", "FunctionSysCode", "SerNum" };
            string[] values = { father, guid, name, url, image, enabled.ToString(), functionCode.ToString(), functionSysCode, serNum.ToString() };
            // Integer arguments are stored as their decimal text. The result is true when the new
            // rowid is positive.
            return SQLCommon.AddDataInfo(columns, values, GetSetting.mainMenu, "ID", "") > 0;
        }

        public static bool SaveMenu(string guid, string name, string url, string image, int enabled, int functionCode, string functionSysCode, int serNum)
        {
            string[] columns = { "说明", "url", "image", "enabled", "FunctionCode", "FunctionSysCode", "SerNum" };
            string[] values = { name, url, image, enabled.ToString(), functionCode.ToString(), functionSysCode, serNum.ToString() };
            // True when at least one row with this GUID was updated; a missing GUID gives false.
            return SQLCommon.UpdateDataInfo(columns, values, GetSetting.mainMenu, "GUID", guid) > 0;
        }

        public static bool DeleMenu(string guid)
        {
            // Removes only rows whose GUID matches; rows that point to it through Father_GUID
            // stay.
            return SQLCommon.ExecuteSQL("delete from " + GetSetting.mainMenu + " where GUID=@p0", guid) > 0;
        }
    }
}
