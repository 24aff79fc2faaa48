/*
 * Serves a user picker: it finds users by name, department or role, and resolves the current user
 * or a list of names. Each lookup action builds two results at once: an HTML table fragment (a
 * multi-select list or clickable rows) and a JSON array of department, username and name. The JSON
 * array is returned whenever at least one entry was added; otherwise the HTML is returned. That
 * happens for empty query and department results, and in multi-select mode when phone display is
 * on. Secret-level filtering passes the caller's sl value to the lookups only when
 * WorkFlowClass.FilterSecrectLevel is not "0". Excluded login names arrive as a comma-separated
 * "ex" list.
 */
using System;
using System.Text;
using System.Web;
using System.Data;
using System.Collections;
using IDAL.WorkFlow.General;
using UserMngInfo;
using Microsoft.AspNetCore.Mvc;
using WebPage.Page;

namespace FenteRix.Controllers.Main
{
    /// <summary>
    /// 用户查询
    /// </summary>
    public class SelectUserController : AjaxController
    {
        /// <summary>
        /// 设计器动态获取当前操作人
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string sdgetuser()
        {
            //未登录时按IP在在线用户中查找
            string ip = Q("ip");
            string mac = Q("mac");
            // The IP lookup is used only when um is null. Otherwise the current user's name is
            // returned without looking at the parameters.
            if (um == null)
            {
                //在线用户列表
                foreach (UserMng onlineum in SystemCodeInfo.UserOnlineList.Values)
                {
                    // Null entries in the online list are skipped. The first user whose IP matches
                    // wins, and no match returns "".
                    if (onlineum != null)
                    {
                        if (onlineum.IP == ip)
                            return onlineum.UserName;
                    }
                }
                return "";
            }
            else
                return um.UserName;
        }

        /// <summary>
        /// 获取人员信息
        /// </summary>
        /// <returns></returns>
        public string getUserInfo()
        {
            string namelist = F("namelist");
            // Each comma-separated name becomes one UserMng lookup in order. For example, "a,b"
            // yields two entries.
            string[] userArray = namelist.Split(',');
            UserMng usermng;
            string userjsons = "";
            for (int i = 0; i < userArray.Length; i++)
            {
                usermng = new UserMng(userArray[i]);
                // These objects use single-quoted JavaScript literal syntax, not strict JSON, and
                // the values are inserted without escaping.
                userjsons += "{department:'" + usermng.Department + "',username:'" + usermng.UserName + "',name:'" + usermng.Name + "'},";
            }
            userjsons = userjsons.TrimEnd(',');
            // An empty namelist splits into one empty entry, which would still produce an object.
            // Resetting here makes the result data:[] in that case.
            if (namelist == "")
                userjsons = "";
            return "{success:true,data:[" + userjsons + "]}";
        }

        /// <summary>
        /// 模糊查询人员
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string query_membershtml()
        {
            // Name and username are URL-decoded before the query. The fuzzy matching itself is
            // done by UserInfoControl.UserListForQuery.
            string name = HttpUtility.UrlDecode(Q("name")) ?? "";
            string username = HttpUtility.UrlDecode(Q("username")) ?? "";
            string mode = Q("mode") ?? "";
            string sl = Q("sl") ?? "";
            string exceptnamelist = Q("ex") ?? "";
            string showphone = Q("f") ?? "";

            StringBuilder sb = new StringBuilder();
            DataSet ds;
            // When FilterSecrectLevel is "0", the overload without sl is used, so the caller's
            // secret level is ignored.
            if (App_Code.WorkFlowClass.FilterSecrectLevel == "0")
            {
                ds = UserInfoControl.UserListForQuery(username, name);
            }
            else
            {
                ds = UserInfoControl.UserListForQuery(username, name, sl);
            }
            sb.AppendLine("<table class=\"TableBlock\"><tr class=\"TableHeader\"><td colspan=\"2\">备选人员</td></tr>");
            string userjsons = "";
            if (ds != null)
            {
                DataRow[] rd;
                if (!String.IsNullOrEmpty(exceptnamelist))
                {
                    // The exclusion list becomes a DataTable filter. For example, ex="a,b" gives "
                    // 登录名 not in ('a','b')", keeping only rows whose login name is neither.
                    rd = ds.Tables[0].Select(" 登录名 not in ('" + exceptnamelist.Replace(",", "','") + "')");
                }
                else
                {
                    // Without exclusions, every row is copied so that both paths produce a DataRow
                    // array.
                    rd = new DataRow[ds.Tables[0].Rows.Count];
                    for (int i = 0; i < rd.Length; i++)
                    {
                        rd[i] = ds.Tables[0].Rows[i];
                    }
                }

                // An empty filtered result and a null DataSet produce the same "no similar user"
                // HTML. It includes a hidden empty select1, presumably for the page script to
                // find.
                if (rd.Length == 0)
                {
                    sb.AppendLine("<tr class=\"TableData\"><td colspan=\"2\" style=\"white-space:normal\">查询：<font style=\"color:Red\">" + HttpUtility.HtmlEncode(name + "--" + username) + "</font><br/>&nbsp;没有查询到相似的用户<br/>名和姓名。</td></tr><tr class=\"TableData\" style=\"display:none\"><td><select name=\"select1\" id=\"select1\" ></select></td></tr></table>");
                }
                else
                {
                    // "muti" selects the multi-select list. Any other mode value renders one
                    // clickable row per user.
                    if (mode == "muti")
                    {
                        sb.AppendLine("<tr class=\"TableData\"><td>");
                        sb.AppendLine("<select name=\"select1\" id=\"select1\" ondblclick=\"func_delete();\" MULTIPLE style=\"width:120px;height:280px\">");
                        // With f="1", users without a phone number are listed as disabled options.
                        // No JSON is built on this path, so the HTML is what gets returned.
                        if (showphone == "1")
                        {
                            for (int i = 0; i < rd.Length; i++)
                            {
                                // DBNull renders as "", so both a null and a missing phone number
                                // count as empty.
                                if (String.IsNullOrEmpty(rd[i]["联系电话"]?.ToString() ?? ""))
                                {
                                    sb.AppendLine("<option value=\"" + rd[i]["登录名"].ToString() + "\" disabled='disabled' title='用户没有填写联系方式'>" + rd[i]["姓名"].ToString() + "</option>");
                                }
                                else
                                {
                                    sb.AppendLine("<option value=\"" + rd[i]["登录名"].ToString() + "\">" + rd[i]["姓名"].ToString() + "(" + rd[i]["联系电话"]?.ToString() + ")</option>");
                                }
                            }
                        }
                        else
                        {
                            // In multi-select mode without phones, JSON and options are built from
                            // the same rows. Because the JSON is non-empty here, the JSON is
                            // returned and the HTML is dropped.
                            for (int i = 0; i < rd.Length; i++)
                            {
                                userjsons += "{\"department\":\"" + rd[i]["单位名称"].ToString() + "\",\"username\":\"" + rd[i]["登录名"].ToString() + "\",\"name\":\"" + rd[i]["姓名"].ToString() + "\"},";
                                sb.AppendLine("<option value=\"" + rd[i]["登录名"].ToString() + "\">" + rd[i]["姓名"].ToString() + "</option>");
                            }
                        }
                        sb.AppendLine("</select>");
                        sb.AppendLine("</td><td></td></tr></table>");
                    }
                    else
                    {
                        // Single mode numbers each cell tdp_0, tdp_1, …, which the mouseOn,
                        // mouseOff and selectsingle handlers take as the row index.
                        for (int i = 0; i < rd.Length; i++)
                        {

                            userjsons += "{\"department\":\"" + rd[i]["单位名称"].ToString() + "\",\"username\":\"" + rd[i]["登录名"].ToString() + "\",\"name\":\"" + rd[i]["姓名"].ToString() + "\"},";
                            sb.AppendLine("<tr ><td align=\"left\" style=\"width:120px;\" class=\"TableData\" onmouseover=\"mouseOn('tdp_" + i.ToString() + "')\" onmouseout=\"mouseOff('tdp_" + i.ToString() + "')\" onclick=\"selectsingle('" + i.ToString() + "')\" style=\"cursor:hand\" title=\"" + rd[i]["登录名"].ToString() + "\" id=\"tdp_" + i.ToString() + "\">" + rd[i]["姓名"].ToString() + "</td></tr>");
                        }
                        sb.AppendLine("</table>");
                    }
                }
            }
            else
            {
                sb.AppendLine("<tr class=\"TableData\"><td colspan=\"2\" style=\"white-space:normal\">查询：<font style=\"color:Red\">" + HttpUtility.HtmlEncode(name + "--" + username) + "</font><br/>&nbsp;没有查询到相似的用户<br/>名和姓名。</td></tr><tr class=\"TableData\" style=\"display:none\"><td><select name=\"select1\" id=\"select1\" ></select></td></tr></table>");
            }
            // Removes the trailing comma left by the loop before the array is wrapped.
            userjsons = userjsons.TrimEnd(',');

            // No JSON entries means the HTML fragment is the response. Callers must handle both
            // response shapes.
            if (userjsons == "")
                return sb.ToString();
            return "[" + userjsons + "]";
        }

        [HttpGet]
        public string deptmembers()
        {
            // The department parameter is used as given; unlike the name query, it is not
            // URL-decoded here.
            string deptdesc = Q("department") ?? "";
            string mode = Q("mode") ?? "";
            string sl = Q("sl") ?? "";
            string exceptnamelist = Q("ex") ?? "";
            string showphone = Q("f") ?? "";

            StringBuilder sb = new StringBuilder();

            DataSet ds;
            //部门代码格式 代码xxxx
            if (deptdesc.IndexOf("代码") == 0)
            {
                if (App_Code.WorkFlowClass.FilterSecrectLevel == "0")
                {
                    // A value that starts with "代码" is treated as a department code. The
                    // two-character prefix is removed, so "代码0101" looks up code "0101", while any
                    // other value is looked up by department name.
                    ds = UserInfoControl.UserListFromDepartmentCode(deptdesc.Substring(2));
                }
                else
                {
                    ds = UserInfoControl.UserListFromDepartmentCode(deptdesc.Substring(2),sl);
                }
            }
            else
            {
                if (App_Code.WorkFlowClass.FilterSecrectLevel == "0")
                {
                    ds = UserInfoControl.UserListFromDepartment(deptdesc);
                }
                else
                {
                    ds = UserInfoControl.UserListFromDepartment(deptdesc, sl);
                }
            }
            sb.AppendLine("<table class=\"TableBlock\"><tr class=\"TableHeader\"><td colspan=\"2\">备选人员</td></tr>");
            string userjsons = "";

            if (ds != null)
            {
                DataRow[] rd;
                // Same exclusion filter and full-row copy as in query_membershtml.
                if (!String.IsNullOrEmpty(exceptnamelist))
                {
                    rd = ds.Tables[0].Select(" 登录名 not in ('" + exceptnamelist.Replace(",", "','") + "')");
                }
                else
                {
                    rd = new DataRow[ds.Tables[0].Rows.Count];
                    for (int i = 0; i < rd.Length; i++)
                    {
                        rd[i] = ds.Tables[0].Rows[i];
                    }
                }

                // Empty results show the department text HTML-encoded, with the same hidden empty
                // select1 as the query action.
                if (rd.Length == 0)
                {
                    sb.AppendLine("<tr class=\"TableData\"><td colspan=\"2\">部门：<font style=\"color:Red\">" + HttpUtility.HtmlEncode(deptdesc) + "</font><br/>&nbsp;该部门下没有用户。</td></tr><tr class=\"TableData\" style=\"display:none\"><td><select name=\"select1\" id=\"select1\" ></select></td></tr></table>");
                }
                else
                {
                    // The rendering branches match query_membershtml: multi-select with optional
                    // phones, or single clickable rows, with the same JSON-or-HTML return rule.
                    if (mode == "muti")
                    {
                        sb.AppendLine("<tr class=\"TableData\"><td>");
                        sb.AppendLine("<select name=\"select1\" id=\"select1\" ondblclick=\"func_delete();\" MULTIPLE style=\"width:120px;height:280px\">");
                        if (showphone == "1")
                        {
                            for (int i = 0; i < rd.Length; i++)
                            {

                                if (String.IsNullOrEmpty(rd[i]["联系电话"]?.ToString() ?? ""))
                                {
                                    sb.AppendLine("<option value=\"" + rd[i]["登录名"].ToString() + "\" disabled='disabled' title='用户没有填写联系方式'>" + rd[i]["姓名"].ToString() + "</option>");
                                }
                                else
                                {
                                    sb.AppendLine("<option value=\"" + rd[i]["登录名"].ToString() + "\">" + rd[i]["姓名"].ToString() + "(" + rd[i]["联系电话"]?.ToString() + ")</option>");
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < rd.Length; i++)
                            {

                                userjsons += "{\"department\":\"" + rd[i]["单位名称"].ToString() + "\",\"username\":\"" + rd[i]["登录名"].ToString() + "\",\"name\":\"" + rd[i]["姓名"].ToString() + "\"},";
                                sb.AppendLine("<option value=\"" + rd[i]["登录名"].ToString() + "\">" + rd[i]["姓名"].ToString() + "</option>");
                            }
                        }

                        sb.AppendLine("</select>");
                        sb.AppendLine("</td><td></td></tr></table>");
                    }
                    else
                    {
                        for (int i = 0; i < rd.Length; i++)
                        {

                            userjsons += "{\"department\":\"" + rd[i]["单位名称"].ToString() + "\",\"username\":\"" + rd[i]["登录名"].ToString() + "\",\"name\":\"" + rd[i]["姓名"].ToString() + "\"},";
                            sb.AppendLine("<tr ><td align=\"left\" style=\"width:120px;\" class=\"TableData\" onmouseover=\"mouseOn('tdp_" + i.ToString() + "')\" onmouseout=\"mouseOff('tdp_" + i.ToString() + "')\" onclick=\"selectsingle('" + i.ToString() + "')\" style=\"cursor:hand\" title=\"" + rd[i]["登录名"].ToString() + "\" id=\"tdp_" + i.ToString() + "\">" + rd[i]["姓名"].ToString() + "</td></tr>");
                        }
                        sb.AppendLine("</table>");
                    }
                }
            }
            else
            {
                sb.AppendLine("<tr class=\"TableData\"><td colspan=\"2\">部门：<font style=\"color:Red\">" + HttpUtility.HtmlEncode(deptdesc) + "</font><br/>&nbsp;该部门下没有用户。</td></tr><tr class=\"TableData\" style=\"display:none\"><td><select name=\"select1\" id=\"select1\" ></select></td></tr></table>");
            }
            userjsons = userjsons.TrimEnd(',');

            // With phone display on, or no users, the HTML is returned; otherwise the JSON array
            // is.
            if (userjsons == "")
                return sb.ToString();
            return "[" + userjsons + "]";
        }
        /// <summary>
        /// Unlike the other actions, this always returns an object with success and data, where
        /// data is the HTML table encoded as a JavaScript string.
        /// </summary>
        [HttpGet]
        public string roles()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table class=\"TableBlock trHover\" style=\"width:180px;vertical-align:top\">");
            // The role list is URL-decoded and then HTML-encoded before being split on commas. The
            // encoded text is therefore used both as the title attribute and as the cell text.
            string rolelist = HttpUtility.HtmlEncode(Server.UrlDecode(Q("s") ?? ""));
            string[] roleArray = rolelist.Split(',');

            for (int i = 0; i < roleArray.Length; i++)
            {
                // Empty entries, such as from ",," or a trailing comma, are skipped, but i still
                // advances, so the td_ ids can have gaps.
                if (roleArray[i].Length > 0)
                {
                    string title = roleArray[i];
                    // "role@department" entries show the role with a red asterisk whose tooltip
                    // reads "department的role". For example, "mgr@Sales" shows "mgr*" with the
                    // tooltip "Sales的mgr".
                    if (title.IndexOf('@') >= 0)
                    {
                        string fromrolename = title.Substring(0, title.IndexOf("@"));
                        // When the role part is "缺省" or empty, the department is shown instead,
                        // prefixed with "部门：".
                        if (fromrolename == "缺省" || fromrolename == "")
                        {
                            title = "部门：" + title.Substring(title.IndexOf("@") + 1) + "<span style='color:Red;font-size:12pt;' title='" + title.Substring(title.IndexOf("@") + 1) + "的" + title.Substring(0, title.IndexOf("@")) + "'>*</span>";
                        }
                        else
                        {
                            title = title.Substring(0, title.IndexOf("@")) + "<span style='color:Red;font-size:12pt;' title='" + title.Substring(title.IndexOf("@") + 1) + "的" + title.Substring(0, title.IndexOf("@")) + "'>*</span>";
                        }
                    }

                    // Rows alternate between classes TableLine2 (even i) and TableLine1 (odd i).
                    // The onclick passes i so selectthis can find td_i.
                    sb.AppendLine("<tr style=\"cursor:hand\" class=\"TableLine" + ((i % 2 == 0) ? "2" : "1") + "\"><td name=\"tds\" id=\"td_" + i.ToString() + "\" onclick=\"selectthis('" + i.ToString() + "')\" title=\"" + roleArray[i] + "\">" + title + "</td></tr>");
                }
            }
            sb.AppendLine("</table>");
            sb.AppendLine("<script>SelectFirst();</script>");
            // The appended script calls SelectFirst once the fragment is inserted, so the first
            // role can be preselected.
            return "{success:true,data:\"" + HttpUtility.JavaScriptStringEncode(sb.ToString()) + "\"}";
        }

        [HttpGet]
        public string rolemembers()
        {
            string rolename = Q("role") ?? "";
            string mode = Q("mode") ?? "";
            string taskid = Q("taskid") ?? "";
            string sl = Q("sl") ?? "";
            string exceptlist = Q("ex") ?? "";
            string showphone = Q("f") ?? "";
            //密级过滤
            if (sl == "")
                sl = "0";
            // "\\\\" is two backslashes, so each pass halves backslash runs. Running it twice
            // reduces a run of four backslashes to one.
            rolename = rolename.Replace("\\\\", "\\");
            rolename = rolename.Replace("\\\\", "\\");
            StringBuilder sb = new StringBuilder();
            // The exclusion list and secret level are set on SWUserList before AppendUser fills
            // AlUser from the role name. sl was defaulted to "0" above so that an empty parameter
            // converts to 0.
            SWUserList swl = new SWUserList();
            swl.InitAlExcept(exceptlist);
            swl.FilterSecrectLevel = Convert.ToInt32(sl);
            swl.AppendUser(rolename);
            ArrayList alUser = swl.AlUser;

            sb.AppendLine("<table class=\"TableBlock\" style=\"width:120px;\"><tr class=\"TableHeader\"><td colspan=\"2\">备选人员</td></tr>");
            string userjsons = "";
            // A role with users follows the same rendering and JSON rules as the other lookups.
            // Department and name come from a fresh UserMng per user, not from the User object.
            if (alUser.Count > 0)
            {
                UserMng usermng;
                if (mode == "muti")
                {
                    sb.AppendLine("<tr class=\"TableData\"><td>");
                    sb.AppendLine("<select name=\"select1\" id=\"select1\" ondblclick=\"func_delete();\" MULTIPLE style=\"width:120px;height:280px\">");
                    // With phone display on, the User's own PhoneNumber decides whether the option
                    // is disabled. No JSON is produced on this path.
                    if (showphone == "1")
                    {
                        for (int i = 0; i < alUser.Count; i++)
                        {
                            User myuser = (User)alUser[i];
                            if (String.IsNullOrEmpty(myuser.PhoneNumber ?? ""))
                            {
                                sb.AppendLine("<option value=\"" + myuser.UserName + "\" disabled='disabled' title='用户没有填写联系方式'>" + myuser.Name + "</option>");
                            }
                            else
                            {
                                sb.AppendLine("<option value=\"" + myuser.UserName + "\" >" + myuser.Name + "(" + myuser.PhoneNumber + ")</option>");
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < alUser.Count; i++)
                        {
                            User myuser = (User)alUser[i];
                            // Each listed user causes an extra UserMng lookup, used only for the
                            // JSON department and name.
                            usermng = new UserMng(myuser.UserName);

                            userjsons += "{\"department\":\"" + usermng.Department + "\",\"username\":\"" + usermng.UserName + "\",\"name\":\"" + usermng.Name + "\"},";
                            sb.AppendLine("<option value=\"" + myuser.UserName + "\">" + myuser.Name + "</option>");

                        }
                    }
                    sb.AppendLine("</select>");
                    sb.AppendLine("</td><td></td></tr></table>");
                }
                else
                {
                    for (int i = 0; i < alUser.Count; i++)
                    {
                        User myuser = (User)alUser[i];
                        usermng = new UserMng(myuser.UserName);

                        userjsons += "{\"department\":\"" + usermng.Department + "\",\"username\":\"" + usermng.UserName + "\",\"name\":\"" + usermng.Name + "\"},";
                        sb.AppendLine("<tr ><td align=\"left\" style=\"width:120px;\" class=\"TableData\" onmouseover=\"mouseOn('tdp_" + i.ToString() + "')\" onmouseout=\"mouseOff('tdp_" + i.ToString() + "')\" onclick=\"selectsingle('" + i.ToString() + "')\" style=\"cursor:hand\" title=\"" + myuser.UserName + "\" id=\"tdp_" + i.ToString() + "\">" + myuser.Name + "</td></tr>");
                    }
                    sb.AppendLine("</table>");
                }
            }
            else
            {
                // When no user matches, a label for the empty message is built from the
                // HTML-encoded role name.
                string username = "";
                rolename = HttpUtility.HtmlEncode(rolename);

                // For "role@department", only the text before the first comma is kept as the
                // department. For example, "缺省@Sales,x" shows "部门：Sales".
                if (rolename.IndexOf('@') >= 0)
                {
                    string fromrolename = rolename.Substring(0, rolename.IndexOf("@"));
                    string departmentname = rolename.Substring(rolename.IndexOf("@") + 1);

                    if (departmentname.IndexOf(",") >= 0)
                    {
                        departmentname = departmentname.Substring(0, departmentname.IndexOf(","));
                    }
                    // The department label is used for the default or empty role, or whenever the
                    // string contains a comma. Otherwise the wording "该条件" is used.
                    if ((fromrolename == "缺省" || fromrolename == "") || rolename.IndexOf(",") >= 0)
                    {
                        username = "部门：" + departmentname + "<span style='color:Red;font-size:12pt;' title='" + rolename.Substring(rolename.IndexOf("@") + 1) + "的" + rolename.Substring(0, rolename.IndexOf("@")) + "'>*</span>";
                    }
                    else
                    {
                        username = "该条件";
                    }
                }
                else
                {
                    username = "<font style=\"color:Red\">" + rolename + "</font>";
                }
                // The empty case still adds a JSON entry with blank username and name. The role
                // lookup therefore returns a one-element array where the other lookups return
                // HTML.
                userjsons += "{\"department\":\"" + HttpUtility.JavaScriptStringEncode(username) + "下无用户。\",\"username\":\"\",\"name\":\"\"},";

                sb.AppendLine("<tr class=\"TableData\"><td colspan=\"2\">" + username + "下没有用户。</td></tr><tr class=\"TableData\" style=\"display:none\"><td><select name=\"select1\" id=\"select1\" ></select></td></tr></table>");
            }
            userjsons = userjsons.TrimEnd(',');
            // Removes the trailing comma. The HTML is returned only when no JSON entry was added,
            // which happens in multi-select mode with phone display on and at least one user.
            if (userjsons == "")
                return sb.ToString();
            else
                return "[" + userjsons + "]";
        }
    }
}
