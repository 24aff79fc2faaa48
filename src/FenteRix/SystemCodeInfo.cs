/*
 * Keeps application-wide state in static members: the SystemSet rows loaded once by Program, and
 * the table of online users. The named settings all resolve through getMainValue against the
 * cached rows, so database changes appear only when SysinfoDs is reloaded. DefaultLogin adds to
 * UserOnlineList and PageController refreshes or removes entries on each request.
 */
using System.Collections.Generic;
using System.Data;
using DBUtility;
using UserMngInfo;

namespace FenteRix
{
    /// <summary>
    /// 应用程序状态：系统设置与在线用户
    /// </summary>
    public static class SystemCodeInfo
    {
        /// <summary>
        /// SystemSet表的全部设置
        /// </summary>
        public static DataSet SysinfoDs { get; set; }
        public static SysTemInfo Systeminfo { get; set; }
        /// <summary>
        /// 在线用户，键为登录名
        /// </summary>
        public static Dictionary<string, UserMng> UserOnlineList { get; } = new Dictionary<string, UserMng>();

        /// <summary>
        /// 登录页面区分：管理员与普通用户使用各自的登录页面
        /// </summary>
        public static bool LoginDifferent => getMainValue("Main", "登录页面区分", "value") == "是";
        /// <summary>
        /// 密码策略
        /// </summary>
        public static string DefaultSecurityLevel => getMainValue("Main", "密码策略", "value");
        /// <summary>
        /// 初始密码
        /// </summary>
        public static string StartCode => getMainValue("Main", "初始密码", "value");

        /// <summary>
        /// 取类型与名称对应设置的某列，无则为空
        /// </summary>
        public static string getMainValue(string type, string name, string column)
        {
            // Null before Program loads the settings, or when that load hit a SQL error.
            if (SysinfoDs == null)
                return "";
            // Linear scan, and the first matching row wins. A column name that is not in the table
            // makes the indexer throw.
            foreach (DataRow row in SysinfoDs.Tables[0].Rows)
            {
                if (row["类型"].ToString() == type && row["名称"].ToString() == name)
                    return row[column].ToString();
            }
            return "";
        }

        /// <summary>
        /// 按编号取流程图定义
        /// </summary>
        public static KeyWord getMap(string bh)
        {
            // Null on a SQL error or when no row has this BH; with duplicate BH values only the
            // first row is used.
            DataSet ds = SQLCommon.DataSetSQL("select Content from EvraroMapDirectory where BH=@p0", bh);
            if (ds == null || ds.Tables[0].Rows.Count == 0)
                return null;
            return new KeyWord { value = ds.Tables[0].Rows[0]["Content"].ToString() };
        }
    }
}
