/*
 * Collects the users who may handle a workflow step. InitAlExcept sets the logins to skip and
 * FilterSecrectLevel sets the minimum secrecy level. Both should be set before AppendUser is
 * called, because AppendUser applies them as it reads. Each AppendUser call scans the whole
 * usermng table and appends matches to AlUser. A login already in the list is never added twice.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using DBUtility;

namespace IDAL.WorkFlow.General
{
    /// <summary>
    /// 按角色与部门选取的流程办理人员
    /// </summary>
    public class SWUserList
    {
        /// <summary>
        /// Empty until InitAlExcept is called, so by default no one is excluded.
        /// </summary>
        private string[] alExcept = new string[0];

        /// <summary>
        /// 密级低于此值的用户不选
        /// </summary>
        public int FilterSecrectLevel { get; set; }
        /// <summary>
        /// 选出的用户（User）
        /// </summary>
        public ArrayList AlUser { get; } = new ArrayList();

        /// <summary>
        /// 不选的用户，逗号分隔的登录名
        /// </summary>
        public void InitAlExcept(string list)
        {
            // Entries are not trimmed, so "a, b" excludes "a" and " b".
            alExcept = list.Split(',', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 加入角色下的用户："角色@部门[,部门…]"为这些部门中有该角色的用户，角色为"缺省"或空时为这些部门的全部用户；无@时为有该角色的全部用户
        /// </summary>
        public void AppendUser(string role)
        {
            string roleName = role;
            string[] departments = null;
            // E.g. "审批@财务,人事" gives the role "审批" and the departments {"财务","人事"}.
            if (role.IndexOf('@') >= 0)
            {
                roleName = role.Substring(0, role.IndexOf('@'));
                departments = role.Substring(role.IndexOf('@') + 1).Split(',');
            }
            // Without "@", an empty role matches nobody. Role lists are split with empty entries
            // removed, so "" never appears in them.
            bool everyRole = departments != null && (roleName == "缺省" || roleName == "");
            // A null result from a SQL error makes the Tables[0] access throw.
            DataSet ds = SQLCommon.DataSetSQL("select 登录名,姓名,联系电话,单位名称,角色,密级 from usermng order by ID");
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                string userName = row["登录名"].ToString();
                // Department names must match exactly; they are not trimmed.
                if (departments != null && !departments.Contains(row["单位名称"].ToString()))
                    continue;
                if (!everyRole && !row["角色"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(roleName))
                    continue;
                // Prefixing "0" lets an empty level parse as 0, and "3" parse from "03" as 3;
                // non-numeric text throws FormatException.
                if (alExcept.Contains(userName) || Convert.ToInt32("0" + row["密级"]) < FilterSecrectLevel || AlUser.Cast<User>().Any(u => u.UserName == userName))
                    continue;
                AlUser.Add(new User { UserName = userName, Name = row["姓名"].ToString(), PhoneNumber = row["联系电话"].ToString() });
            }
        }
    }
}
