/*
 * Checks a login name and password against usermng. The password is hashed with GetSetting.getMD5
 * and compared with the stored 密码 text.
 */
using DBUtility;

namespace UserMngInfo
{
    public class Employee
    {
        /// <summary>
        /// 账户与密码相符时返回1，否则0
        /// </summary>
        public int Login(string user, string password, string ip)
        {
            // The ip argument does not take part in the check. A null dataset from a SQL error
            // makes this throw instead of returning 0.
            return SQLCommon.DataSetSQL("select ID from usermng where 登录名=@p0 and 密码=@p1", user, GetSetting.getMD5(password, "MD5")).Tables[0].Rows.Count > 0 ? 1 : 0;
        }
    }
}
