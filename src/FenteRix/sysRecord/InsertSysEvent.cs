/*
 * Checks whether a new password hash repeats one of the user's recent hashes stored in SysLog.
 */
using System.Data;
using DBUtility;

namespace sysRecord
{
    public static class InsertSysEvent
    {
        /// <summary>
        /// 新密码是否为该用户最近n次修改密码日志中记录的密码
        /// </summary>
        public static bool IsUserPWDSameToOld(string user, string newMd5, int n)
        {
            // Newest rows come first. With SQLite's LIMIT, n=0 returns no rows, so the check
            // passes, and a negative n returns every matching row. A null result from a SQL error
            // makes the loop throw.
            DataSet ds = SQLCommon.DataSetSQL("select 备注 from SysLog where 用户=@p0 and 类型='修改密码' and 内容='修改密码' order by ID desc limit @p1", user, n);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                if (row["备注"].ToString() == newMd5)
                    return true;
            }
            return false;
        }
    }
}
