/*
 * Reads user lists (login name, name, unit name, phone) from the usermng table and writes a user's
 * password column, all through SQLCommon with positional @p0, @p1… parameters. The three list
 * queries differ only in their filter, which is a name fragment, a unit name or a unit code. Each
 * keeps users whose 密级 is at least the given level and orders them by ID.
 */
using System;
using System.Data;
using DBUtility;

namespace UserMngInfo
{
    /// <summary>
    /// 用户查询
    /// </summary>
    public static class UserInfoControl
    {
        private const string Columns = "select 登录名,姓名,单位名称,联系电话 from usermng where ";

        /// <summary>
        /// 登录名和姓名包含所给文字的用户，给出sl时只取密级不低于sl的用户
        /// </summary>
        public static DataSet UserListForQuery(string username, string name, string sl = "0")
        {
            // Prefixing "0" turns an empty or null sl into 0 and "2" into "02", which is 2.
            // instr(x,'')>0 holds in SQLite, so an empty fragment matches every row.
            return SQLCommon.DataSetSQL(Columns + "instr(登录名,@p0)>0 and instr(姓名,@p1)>0 and 密级>=@p2 order by ID", username, name, Convert.ToInt32("0" + sl));
        }

        /// <summary>
        /// 部门下的用户，给出sl时只取密级不低于sl的用户
        /// </summary>
        public static DataSet UserListFromDepartment(string name, string sl = "0")
        {
            return SQLCommon.DataSetSQL(Columns + "单位名称=@p0 and 密级>=@p1 order by ID", name, Convert.ToInt32("0" + sl));
        }

        public static DataSet UserListFromDepartmentCode(string code, string sl = "0")
        {
            return SQLCommon.DataSetSQL(Columns + "单位代码=@p0 and 密级>=@p1 order by ID", code, Convert.ToInt32("0" + sl));
        }

        public static int UpdateUserMngPd(string user, string md5)
        {
            return SQLCommon.ExecuteSQL("update usermng set 密码=@p0 where 登录名=@p1", md5, user);
        }
    }
}
