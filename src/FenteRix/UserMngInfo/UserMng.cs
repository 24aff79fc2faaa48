/*
 * Loads one usermng row by login name. DefaultLogin and PageController then fill in and refresh
 * its session fields.
 */
using System.Data;
using DBUtility;

namespace UserMngInfo
{
    /// <summary>
    /// 用户信息，在线时另记IP、会话和最后在线时间
    /// </summary>
    public class UserMng
    {
        public DataSet Userds { get; }
        public string UserName { get; } = "";
        public string Name { get; } = "";
        public string Department { get; } = "";
        public string IP { get; set; }
        public string Session_ID { get; set; }
        /// <summary>
        /// Holds the "yyyy-MM-dd HH:mm:ss" time written at login and on each later request.
        /// </summary>
        public string imworktime { get; set; }

        public UserMng(string name)
        {
            Userds = SQLCommon.DataSetSQL("select * from usermng where 登录名=@p0", name);
            // With no matching row, or a SQL error, UserName, Name and Department stay "".
            if (Userds != null && Userds.Tables[0].Rows.Count > 0)
            {
                DataRow row = Userds.Tables[0].Rows[0];
                UserName = row["登录名"].ToString();
                Name = row["姓名"].ToString();
                Department = row["单位名称"].ToString();
            }
        }
    }
}
