/*
 * Serves the system-settings pages. It covers password changes, saving the main-interface texts,
 * building and editing the menu tree, the online-user list and forced logout, alert settings,
 * per-user shortcut menus and flow-chart images. Both password actions run the same steps in
 * order: Base64-decode the submitted fields, check them against the configured length and
 * character rules, rebind the session to the named account, check the hash against password
 * history, update the account, then write a log entry and an event record. Several actions read or
 * change shared state held in static SystemCodeInfo caches and in inherited fields such as
 * SessionUserName, IP, um, ds and dictionary. The menu actions build HTML cells into DataTable
 * rows before turning the rows into JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DBUtility;
using Microsoft.AspNetCore.Mvc;
namespace FenteRix.Controllers.Main
{
    /// <summary>
    /// Most actions return the string built by the inherited msg helper from a success flag and a
    /// text. The msgno, msge and write members are used as alternative return values.
    /// </summary>
    public class SystemSetController : WebPage.Page.GridMiniUIListController
    {
        /// <summary>
        /// Classifies one character by ASCII range into 1 (digit), 2 (uppercase), 4 (lowercase) or
        /// 8 (everything else). Space, punctuation and all non-ASCII characters therefore count as
        /// special. For example, 'a' (97) gives 4, 'Z' (90) gives 2, and '_' (95) gives 8 because
        /// it falls between the uppercase and lowercase ranges.
        /// </summary>
        private int CharMode(char c)
        {
            if (c >= 48 && c <= 57) //数字
                return 1;
            else if (c >= 65 && c <= 90) //大写字母
                return 2;
            else if (c >= 97 && c <= 122) //小写
                return 4;
            else
                return 8; //特殊字符
        }
        /// <summary>
        /// All three password fields pass through this before any comparison, length check or
        /// hashing. Every later rule therefore works on the decoded text, not on the Base64 form.
        /// </summary>
        private string uncompileStr(string code)
        {
            return DBUtility.Decrypt.Base64Decode(code);
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string changeMyPass()
        {
            // The "0" prefix makes an empty setting parse as 0, which switches the length check
            // off, while "8" becomes "08" and parses as 8. A non-numeric setting throws here,
            // before any request field is read.
            int lenght = Convert.ToInt32("0" + DBUtility.GetSetting.CodeLength);
            string type = DBUtility.GetSetting.CodeString;//因为json 兼容性问题json过来的密码是转码过后的字符串需要解码
            // Parsed the same way as the length. It is the number of earlier passwords the history
            // lookup compares against, and it is also shown in the failure message.
            int differentCount = Convert.ToInt32("0" + DBUtility.GetSetting.CodeDifferent);
            // The values under keys o, n2 and n3 are the old password, the new password and its
            // confirmation, each Base64-encoded.
            var PassWordOld = F("o");
            var passwordto = F("n2");
            var passwordto2 = F("n3");
            PassWordOld = uncompileStr(PassWordOld);
            passwordto = uncompileStr(passwordto);
            passwordto2 = uncompileStr(passwordto2);
            #region 基本验证插入事件 返回异常信息
            //如果两次密码不匹配
            string bz = "";
            // The checks run in a fixed order and the first failure returns, writing a failure log
            // entry before it does. The comparison is exact and ordinal, so a difference in case
            // or trailing spaces fails.
            if (passwordto != passwordto2)
            {
                bz = "失败，两次输入密码须相同";
                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "失败，两次输入密码须相同");
                return msg(false, bz);
            }
            // Only a whitespace-only password is rejected. A password with leading or trailing
            // spaces is kept untrimmed for the length check and for hashing.
            if (passwordto.Trim() == "")
            {
                bz = "失败，新密码不能为空";
                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "失败，新密码不能为空");
                return msg(false, bz);
            }

            //检查新密码长度
            if (lenght != 0)
            {
                // A password of exactly the configured length passes. With CodeLength 8, a
                // 7-character password fails and an 8-character one is accepted. Length counts
                // UTF-16 characters.
                if (passwordto.Length < lenght)
                {
                    bz = "失败，密码长度须大于" + lenght.ToString();
                    InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "失败，密码长度须大于" + lenght.ToString());
                    return msg(false, bz);
                }
            }

            //检查新密码是否符合规则
            if (type != "")
            {
                bool IsNum = false;
                bool IsWord = false;
                bool IsUpper = false;
                bool IsSpecial = false;
                char[] charpass = passwordto.ToCharArray();
                if (type.Contains("1"))//数字
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        if (CharMode(charpass[ii]) == 1)
                        {
                            IsNum = true;
                            break;
                        }
                    }
                }
                else IsNum = true;
                if (type.Contains("s"))//字母
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        // An ASCII letter of either case satisfies the letter rule. Non-ASCII
                        // letters do not count here; CharMode puts them in the special class.
                        if (CharMode(charpass[ii]) == 4 || CharMode(charpass[ii]) == 2)
                        {
                            IsWord = true;
                            break;
                        }
                    }
                }
                else IsWord = true;
                if (type.Contains("-"))//特殊字符
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        if (CharMode(charpass[ii]) == 8)
                        {
                            IsSpecial = true;
                            break;
                        }
                    }
                }
                else IsSpecial = true;
                if (type.Contains("S"))//大小写
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        if (CharMode(charpass[ii]) == 2)
                        {
                            IsUpper = true;
                            break;
                        }
                    }
                }
                else IsUpper = true;

                // When several rules fail, each later assignment overwrites bz, so only one
                // message is reported. Uppercase wins over letter, letter over special, and
                // special over digit. For example, "abcdef" under "1-S" fails on digit, special
                // and uppercase, and the uppercase message is the one returned and logged.
                if (!IsSpecial || IsUpper == false || IsWord == false || !IsNum)
                {
                    if (!IsNum) bz = "失败，新密码须含有数字";
                    if (!IsSpecial) bz = "失败，新密码须含有特殊符号";
                    if (!IsWord) bz = "失败，新密码须含有字母";
                    if (!IsUpper) bz = "失败，新密码须含有大写字母";
                    InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", bz);

                    return msg(false, bz);
                }
            }
            #endregion
            // The Employee object is used only to verify the old password through Login.
            var Employee = new UserMngInfo.Employee();
            bz = "";
            // The account comes from the request here, after the rule checks. Failure entries
            // logged earlier therefore use whatever SessionUserName and IP held before this point.
            var userName = F("user");//当前登录账户
            // Fills IP from the connection only when it is empty. The "::ffff:" prefix is stripped
            // so an IPv4-mapped address is recorded in dotted form.
            if (IP == null || IP == "") IP = cConnext.Connection.RemoteIpAddress.ToString().Replace("::ffff:", "");
            if ((userName ?? "") == "")
            {
                return msg(false, "获取账户信息失败");
            }
            // Rebinds um and SessionUserName to the requested account. The history lookup, the log
            // entries and the event record that follow all use this account.
            um = new UserMngInfo.UserMng(userName);
            SessionUserName = userName;
            // A result greater than zero counts as a correct old password. Zero or a negative
            // value falls to the final else branch, which reports a wrong original password.
            var x = Employee.Login(userName, PassWordOld, IP);//验证原密码
            if (x > 0)
            {
                string str1 = "";
                if (passwordto == passwordto2)
                {
                    // Compares the decoded plaintexts, so a new password equal to the old one is
                    // rejected before any hashing or database work.
                    if (passwordto == PassWordOld)
                    {
                        str1 = "失败，新密码不能和原密码一样";
                        bz = str1;
                        InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", str1);
                        return msg(false, bz);
                    }
                    else
                    {
                        // The history lookup receives this getMD5 hash of the new password, not
                        // the plaintext, together with the number of past passwords to compare.
                        string newPass = DBUtility.GetSetting.getMD5(passwordto, "MD5");
                        //验证此密码在之前几次使用中是否出现过
                        bool isUsedBefore = sysRecord.InsertSysEvent.IsUserPWDSameToOld(SessionUserName, newPass, differentCount);
                        // The message is built before the result is known and is used only when
                        // the password was already in use.
                        str1 = "失败，密码应与前【" + differentCount.ToString() + "】次密码不同";
                        if (isUsedBefore)
                        {
                            InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", str1);
                            bz = str1;
                            return msg(false, bz);

                        }
                        else
                        {
                            // The stored value is the same hash sent to the history lookup. A
                            // count of zero means no row was updated and leads to the generic
                            // failure reply.
                            int count = UserMngInfo.UserInfoControl.UpdateUserMngPd(userName, DBUtility.GetSetting.getMD5(passwordto, "MD5"));
                            if (count > 0)
                            {
                                // The success log entry carries the hashed new password as its
                                // detail text.
                                InsertLog(SessionUserName, IP, "修改密码", "修改密码", DBUtility.GetSetting.getMD5(passwordto, "MD5"));

                                // colname and colvalue are parallel arrays, so index i of one
                                // pairs with index i of the other. Adding a column needs an entry
                                // in both at the same position. The timestamp includes
                                // milliseconds.
                                String[] colname = new String[] {"类型", "任务类别", "来源","用户","IP","时间" };
                                String[] colvalue = new String[] { "信息", "修改密码", "平台", um.UserName, IP, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") };
                                DBUtility.SQLCommon.AddDataInfo(colname, colvalue, "VAllSysEventLog", "ID", "");
                                bz = "修改成功";
                                // A pending NeedChangePWD session flag, or type=first in the query
                                // (compared case-insensitively through ToLower), makes the reply
                                // carry defaultUrl instead of an empty text. The flag is cleared
                                // so it is not reported again.
                                if ((GetSession("NeedChangePWD") ?? "") != "" || Q("type").ToLower() == "first")
                                {
                                    String url = DBUtility.GetSetting.defaultUrl;
                                    SetSession("NeedChangePWD", "");
                                    return msg(true, url);
                                }
                                else
                                {
                                    return msg(true, "");
                                }
                            }
                            else
                            {
                                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "操作失败。");
                                bz = "操作失败,请联系管理员";
                                return msg(false, bz);
                            }
                        }
                    }
                }
                else
                {
                    InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "两次密码不一致。");
                    bz = "两次密码不一致";
                    return msg(false, bz);
                }
            }
            else
            {
                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "操作失败，原密码错误。");
                bz = "操作失败，原密码错误。";
                return msg(false, bz);
            }
        }
        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string changeUserPass()
        {
            // Applies the same settings, decoding, rule order and priority of messages as
            // changeMyPass. From the history check onward the two actions run the same steps.
            int lenght = Convert.ToInt32("0" + DBUtility.GetSetting.CodeLength);
            string type = DBUtility.GetSetting.CodeString;//因为json 兼容性问题json过来的密码是转码过后的字符串需要解码
            int differentCount = Convert.ToInt32("0" + DBUtility.GetSetting.CodeDifferent);
            var PassWordOld = F("o");
            var passwordto = F("n2");
            var passwordto2 = F("n3");
            PassWordOld = uncompileStr(PassWordOld);
            passwordto = uncompileStr(passwordto);
            passwordto2 = uncompileStr(passwordto2);
            #region 基本验证插入事件 返回异常信息
            // An empty old password is replaced with SystemCodeInfo.StartCode. The "same as old"
            // check then compares the new password against that value.
            if (PassWordOld == "") PassWordOld = SystemCodeInfo.StartCode;
            //如果两次密码不匹配
            string bz = "";
            if (passwordto != passwordto2)
            {
                bz = "失败，两次输入密码须相同";
                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "失败，两次输入密码须相同");
                return msg(false, bz);
            }
            if (passwordto.Trim() == "")
            {
                bz = "失败，新密码不能为空";
                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "失败，新密码不能为空");
                return msg(false, bz);
            }

            //检查新密码长度
            if (lenght != 0)
            {
                if (passwordto.Length < lenght)
                {
                    bz = "失败，密码长度须大于" + lenght.ToString();
                    InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "失败，密码长度须大于" + lenght.ToString());
                    return msg(false, bz);
                }
            }

            //检查新密码是否符合规则
            if (type != "")
            {


                bool IsSpecial = false;
                bool IsNum = false;
                bool IsWord = false;
                bool IsUpper = false;
                char[] charpass = passwordto.ToCharArray();


                if (type.Contains("1"))//数字
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        if (CharMode(charpass[ii]) == 1)
                        {
                            IsNum = true;
                            break;
                        }
                    }
                }
                else IsNum = true;
                if (type.Contains("s"))//字母
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        if (CharMode(charpass[ii]) == 4 || CharMode(charpass[ii]) == 2)
                        {
                            IsWord = true;
                            break;
                        }
                    }
                }
                else IsWord = true;
                if (type.Contains("-"))//特殊字符
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        if (CharMode(charpass[ii]) == 8)
                        {
                            IsSpecial = true;
                            break;
                        }
                    }
                }
                else IsSpecial = true;
                if (type.Contains("S"))//大小写
                {
                    for (int ii = 0; ii < charpass.Length; ii++)
                    {
                        if (CharMode(charpass[ii]) == 2)
                        {
                            IsUpper = true;
                            break;
                        }
                    }
                }
                else IsUpper = true;
                if (!IsSpecial || IsUpper == false || IsWord == false || !IsNum)
                {
                    if (!IsNum) bz = "失败，新密码须含有数字";
                    if (!IsSpecial) bz = "失败，新密码须含有特殊符号";
                    if (!IsWord) bz = "失败，新密码须含有字母";
                    if (!IsUpper) bz = "失败，新密码须含有大写字母";
                    InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", bz);
                    return msg(false, bz);
                }
            }
            #endregion
            var Employee = new UserMngInfo.Employee();
            bz = "";
            var userName = F("user");//当前登录账户
            if (IP == null || IP == "") IP = cConnext.Connection.RemoteIpAddress.ToString().Replace("::ffff:", "");
            if ((userName ?? "") == "")
            {
                return msg(false, "获取账户信息失败");
            }
            // Rebinds um and SessionUserName to the account named in the request. The history
            // lookup, the password update and the event record all work on that account.
            um = new UserMngInfo.UserMng(userName);
            SessionUserName = userName;

            int x = 1;
            if (x > 0)
            {
                string str1 = "";
                if (passwordto == passwordto2)
                {
                    if (passwordto == PassWordOld)
                    {
                        str1 = "失败，新密码不能和原密码一样";
                        bz = str1;
                        InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", str1);
                        return msg(false, bz);
                    }
                    else
                    {
                        // Hashes the new password with getMD5 before the history lookup, exactly
                        // as changeMyPass does. The same hash is stored on success.
                        string newPass = DBUtility.GetSetting.getMD5(passwordto, "MD5");
                        //验证此密码在之前几次使用中是否出现过
                        bool isUsedBefore = sysRecord.InsertSysEvent.IsUserPWDSameToOld(SessionUserName, newPass, differentCount);
                        str1 = "失败，密码应与前【" + differentCount.ToString() + "】次密码不同";
                        if (isUsedBefore)
                        {
                            InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", str1);
                            bz = str1;
                            return msg(false, bz);

                        }
                        else
                        {
                            int count = UserMngInfo.UserInfoControl.UpdateUserMngPd(userName, DBUtility.GetSetting.getMD5(passwordto, "MD5"));
                            if (count > 0)
                            {
                                InsertLog(SessionUserName, IP, "修改密码", "修改密码", DBUtility.GetSetting.getMD5(passwordto, "MD5"));

                                String[] colname = new String[] { "类型", "任务类别", "来源", "用户", "IP", "时间" };
                                String[] colvalue = new String[] { "信息", "修改密码", "平台", um.UserName, IP, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") };
                                DBUtility.SQLCommon.AddDataInfo(colname, colvalue, "VAllSysEventLog", "ID", "");
                                bz = "修改成功";
                                // After a successful change, the same NeedChangePWD / type=first
                                // handling decides whether the reply carries defaultUrl.
                                if ((GetSession("NeedChangePWD") ?? "") != "" || Q("type").ToLower() == "first")
                                {
                                    String url = DBUtility.GetSetting.defaultUrl;
                                    SetSession("NeedChangePWD", "");
                                    return msg(true, url);
                                }
                                else
                                {
                                    return msg(true, "");
                                }
                            }
                            else
                            {
                                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "操作失败。");
                                bz = "操作失败,请联系管理员";
                                return msg(false, bz);
                            }
                        }
                    }
                }
                else
                {
                    InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "两次密码不一致。");
                    bz = "两次密码不一致";
                    return msg(false, bz);
                }
            }
            else
            {
                InsertLog(SessionUserName, IP, "修改密码", "修改密码失败", "操作失败，原密码错误。");
                bz = "操作失败，原密码错误。";
                return msg(false, bz);
            }
        }

        [HttpPost]
        public string MainInterface_save()
        {
            // Each call stores one named setting under the category "自定义", taking its value from
            // the matching page field.
            SqlDataProvider.InsertOrUpdateSystemSet("欢迎用语", FF("tbxWelCome"), "自定义");
            SqlDataProvider.InsertOrUpdateSystemSet("主窗口标题", FF("tbxProdName"), "自定义");
            SqlDataProvider.InsertOrUpdateSystemSet("系统名称", FF("tbxName"), "自定义");
            SqlDataProvider.InsertOrUpdateSystemSet("状态栏", FF("tbxBottom"), "自定义");
            SqlDataProvider.InsertOrUpdateSystemSet("状态栏速度", FF("tbxSpeed"), "自定义");
            SqlDataProvider.InsertOrUpdateSystemSet("公司名称", FF("txtCompanyName"), "自定义");
            SqlDataProvider.InsertOrUpdateSystemSet("版权信息", FF("txtCopyright"), "自定义");
            SqlDataProvider.InsertOrUpdateSystemSet("系统访问计数开始日期", FF("txtBeginDate"), "自定义");
            // Reloads every system value after all the writes and rebuilds Systeminfo, so readers
            // of the static cache see the new texts. Doing this before the writes would cache the
            // old values.
            SystemCodeInfo.SysinfoDs = SqlDataProvider.GetAllSystemValue();
            SystemCodeInfo.Systeminfo = new SysTemInfo();
            return msg(true, "");
        }

        /// <summary>
        /// 加载菜单
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string LoadMenuItem()
        {
            // An empty guid is replaced with "0" before the rows are fetched for it.
            var guid = Q("guid");
            if (guid == "")
                guid = "0";
            DataSet myds = SqlDataProvider.GetmainMenu_leaf_Setting(guid);

            if (myds != null && myds.Tables[0].Rows.Count > 0)
            {
                // Adds string columns that are filled per row below. DataTable column lookup
                // ignores case, so an existing GUID column stops a second guid column from being
                // added. In that case the assignment of rows["guid"] from rows["GUID"] writes a
                // column to itself.
                myds.Tables[0].Columns.Add("isfolder");

                myds.Tables[0].Columns.Add("name");

                myds.Tables[0].Columns.Add("isLeaf");

                myds.Tables[0].Columns.Add("expanded");

                if (!myds.Tables[0].Columns.Contains("guid"))
                    myds.Tables[0].Columns.Add("guid");
                myds.Tables[0].Columns.Add("isenabled");
                myds.Tables[0].Columns.Add("EditeMenu");
                myds.Tables[0].Columns.Add("AddMenu");
                myds.Tables[0].Columns.Add("DeleteMenu");
                foreach (DataRow rows in myds.Tables[0].Rows)
                {
                    rows.BeginEdit();

                    // The icon comes from the image column and falls back to @system.gif when that
                    // column is empty. The label comes from 说明, and rows whose 系统 value is "sys"
                    // are drawn grey.
                    rows["name"] = "<img src='/images/menu/" + (rows["image"].ToString() == "" ? "@system.gif" : rows["image"].ToString()) + "' alt='" + rows["说明"]?.ToString() + "' style='vertical-align: middle; width: 18px;' /> " + (rows["系统"].ToString() == "sys" ? "<span style='color:#999999;'>" + rows["说明"].ToString() + "</span>" : "<span>" + rows["说明"].ToString() + "</span>");

                    // isLeaf is the string "true" only when HASCHILD is exactly "0", and expanded
                    // is always "false". Both are strings, not booleans.
                    rows["isLeaf"] = (rows["HASCHILD"]?.ToString() ?? "") == "0" ? "true" : "false";

                    rows["expanded"] = "false";

                    rows["guid"] = rows["GUID"];

                    // The enabled value "1" shows as 是, and any other value shows as 否.
                    rows["isenabled"] = rows["enabled"].ToString() == "1" ? "是" : "否";
                    // Each link embeds the row GUID, and the add and delete links also embed the
                    // 说明 text, as arguments to the page's EditeMenu, AddMenu and DeleteMenu script
                    // functions.
                    rows["EditeMenu"] = "<a href=javascript:EditeMenu('" + rows["GUID"]?.ToString() + "') title='编辑菜单'><img src='/images/edit.gif' alt='编辑菜单' style='vertical-align: middle; width: 18px;' />编辑</a>";
                    rows["AddMenu"] = "<a href=javascript:AddMenu('" + rows["GUID"]?.ToString() + "','" + rows["说明"].ToString() + "') title='添加子菜单'><img src='/images/add.gif' alt='添加子菜单' style='vertical-align: middle; width: 18px;' />添加</a>";
                    rows["DeleteMenu"] = "<a href=javascript:DeleteMenu('" + rows["GUID"]?.ToString() + "','" + rows["说明"].ToString() + "') title='删除菜单'><img src='/ext/resources/ext-theme-classic/images/icons/fam/cross.gif' alt='删除菜单' style='vertical-align: middle; width: 18px;' /></a>";
                    // Removes the delete link from rows that have children. A HASCHILD of "3"
                    // clears it, while "0" or an empty value keeps it.
                    if ((rows["HASCHILD"]?.ToString() ?? "") != "0" && (rows["HASCHILD"]?.ToString() ?? "") != "")
                    {
                        rows["DeleteMenu"] = "";
                    }
                    rows.EndEdit();
                }

                // Upper-cases every column name except isLeaf and expanded, so keys such as NAME,
                // GUID and ISENABLED appear in capitals in the JSON while those two keep their
                // mixed case.
                foreach (DataColumn col in myds.Tables[0].Columns)
                {
                    if (col.ColumnName == "isLeaf" || col.ColumnName == "expanded")
                    {
                    }
                    else
                        col.ColumnName = col.ColumnName.ToUpper();
                }
                // Keeps only the text from the first '[' through the last ']', so whatever
                // GetJSONString wraps around the row array is dropped and a bare array is
                // returned.
                string json = DBUtility.SQLCommon.GetJSONString(myds.Tables[0]);

                int a = json.IndexOf("[");
                int b = json.LastIndexOf("]");

                json = json.Substring(a, b - a + 1);
                return json;
            }
            else
                return msgno;

        }

        [HttpPost]
        public string menu_MenuSave()
        {
            // The type query value chooses add, edit or delete. Any other value falls through to
            // msge at the end.
            var typename = Q("type");
            if (typename == "add")
            {
                try
                {
                    var FatherGUID = F("FatherGUID_Tb");
                    var Name = F("Name_Tb");
                    if (Name == "")
                    {
                        return msg(false, "菜单名不能为空");
                    }
                    var Url = F("Url_Tb");
                    var Image = F("Image_Tb");
                    // The menu is enabled only when the radio value is Rb_enable_y.
                    int _Enable = F("Rb_enable") == "Rb_enable_y" ? 1 : 0;
                    // The new menu's GUID is generated here, not taken from the request.
                    var ID = Guid.NewGuid().ToString();
                    var functioncode = F("tbxFunctionCode");
                    if (functioncode == "")
                    {
                        return msg(false, "功能编号不能为空");
                    }
                    var functionsyscode = F("txtFunctionSysCode");
                    // Convert.ToInt32 throws on an empty, non-numeric or out-of-range value, for
                    // example an empty tbxSerNum. The catch below turns that into the "参数类型错误"
                    // reply. The function code is converted the same way in the AddMenu call.
                    var sernum = Convert.ToInt32(F("tbxSerNum"));

                    if (SqlDataProvider.AddMenu(FatherGUID, ID, Name, Url, Image, _Enable, Convert.ToInt32(functioncode), functionsyscode, sernum))
                    {
                        // The log entry is written only after AddMenu reports success, and then
                        // control reaches the success reply below the try block.
                        InsertLog(SessionUserName, IP, "菜单操作", "添加菜单,father_GUID" + FatherGUID + "，菜单名" + Name + ",功能编号：" + functioncode, "");

                    }
                    else
                        return msg(false, "未添加成功，请重新添加或联系管理员！");
                }
                catch (Exception)
                {
                    return msg(false, "参数类型错误");
                }


                return msg(true, "");
            }
            else if (typename == "edit")
            {
                try
                {
                    var ID = F("GUID_Tb");
                    if (ID == "")
                    {
                        return msg(false, "异常操作");
                    }
                    var FatherGUID = F("FatherGUID_Tb");
                    var Name = F("Name_Tb");
                    if (Name == "")
                    {
                        return msg(false, "菜单名不能为空");
                    }
                    var Url = F("Url_Tb");
                    var Image = F("Image_Tb");
                    // Edit reads the enabled state from canUse equal to "y", unlike the radio
                    // field used by add.
                    int _Enable = F("canUse") == "y" ? 1 : 0;
                    var functioncode = F("tbxFunctionCode");
                    if (functioncode == "")
                    {
                        return msg(false, "功能编号不能为空");
                    }

                    var functionsyscode = F("txtFunctionSysCode");
                    var sernum = Convert.ToInt32(F("tbxSerNum"));
                    // FatherGUID is read only for the log text. SaveMenu receives no parent value.
                    if (SqlDataProvider.SaveMenu(ID, Name, Url, Image, _Enable, Convert.ToInt32(functioncode), functionsyscode, sernum))
                    {

                        InsertLog(SessionUserName, IP ?? "", "菜单操作", "编辑菜单" + ID + ",father_GUID" + FatherGUID + "，菜单名" + Name + ",功能编号：" + functioncode, "");

                        // Re-reads the edited row, with a subquery counting its children as
                        // HASCHILD, and doubles single quotes in the ID. Rows whose 说明 is '本地程序'
                        // are excluded. When nothing matches, the action reports failure even
                        // though the save succeeded.
                        string sql = "select a.*,( (SELECT count(GUID) FROM " + DBUtility.GetSetting.mainMenu + " WHERE Father_GUID = a.GUID)) AS HASCHILD from " + DBUtility.GetSetting.mainMenu + " a where guid='" + ID?.Replace("'", "''") + "'  and 说明 <> '本地程序' order by SerNum";
                        DataSet myds = DBUtility.SQLCommon.DataSetSQL(sql);


                        if (myds != null && myds.Tables[0].Rows.Count > 0)
                        {
                            myds.Tables[0].Columns.Add("isfolder");

                            myds.Tables[0].Columns.Add("name");

                            myds.Tables[0].Columns.Add("isLeaf");

                            myds.Tables[0].Columns.Add("expanded");

                            if (!myds.Tables[0].Columns.Contains("guid"))
                                myds.Tables[0].Columns.Add("guid");
                            myds.Tables[0].Columns.Add("isenabled");
                            myds.Tables[0].Columns.Add("EditeMenu");
                            myds.Tables[0].Columns.Add("AddMenu");
                            myds.Tables[0].Columns.Add("DeleteMenu");
                            // Formats the row exactly as LoadMenuItem does, so the returned node
                            // has the same columns, HTML cells and key casing as the tree rows.
                            foreach (DataRow rows in myds.Tables[0].Rows)
                            {
                                rows.BeginEdit();

                                rows["name"] = "<img src='/images/menu/" + (rows["image"].ToString() == "" ? "@system.gif" : rows["image"].ToString()) + "' alt='" + rows["说明"]?.ToString() + "' style='vertical-align: middle; width: 18px;' /> " + (rows["系统"].ToString() == "sys" ? "<span style='color:#999999;'>" + rows["说明"].ToString() + "</span>" : "<span>" + rows["说明"].ToString() + "</span>");

                                rows["isLeaf"] = (rows["HASCHILD"]?.ToString() ?? "") == "0" ? "true" : "false";

                                rows["expanded"] = "false";

                                rows["guid"] = rows["GUID"];

                                rows["isenabled"] = rows["enabled"].ToString() == "1" ? "是" : "否";
                                rows["EditeMenu"] = "<a href=javascript:EditeMenu('" + rows["GUID"]?.ToString() + "') title='编辑菜单'><img src='/images/edit.gif' alt='编辑菜单' style='vertical-align: middle; width: 18px;' />编辑</a>";
                                rows["AddMenu"] = "<a href=javascript:AddMenu('" + rows["GUID"]?.ToString() + "','" + rows["说明"].ToString() + "') title='添加子菜单'><img src='/images/add.gif' alt='添加子菜单' style='vertical-align: middle; width: 18px;' />添加</a>";
                                rows["DeleteMenu"] = "<a href=javascript:DeleteMenu('" + rows["GUID"]?.ToString() + "','" + rows["说明"].ToString() + "') title='删除菜单'><img src='/ext/resources/ext-theme-classic/images/icons/fam/cross.gif' alt='删除菜单' style='vertical-align: middle; width: 18px;' /></a>";
                                if ((rows["HASCHILD"]?.ToString() ?? "") != "0" && (rows["HASCHILD"]?.ToString() ?? "") != "")
                                {
                                    rows["DeleteMenu"] = "";
                                }
                                rows.EndEdit();
                            }

                            foreach (DataColumn col in myds.Tables[0].Columns)
                            {
                                if (col.ColumnName == "isLeaf" || col.ColumnName == "expanded")
                                {
                                }
                                else
                                    col.ColumnName = col.ColumnName.ToUpper();
                            }
                            string json = DBUtility.SQLCommon.GetJSONString(myds.Tables[0]);


                            int a = json.IndexOf("[");
                            int b = json.LastIndexOf("]");
                            json = json.Substring(a, b - a + 1);
                            // An empty array text becomes "[]" before being wrapped as nodes in
                            // the success object returned to the client.
                            if (json == "") json = "[]";
                            string nodesjson = "{success:true,msg:{text:''},nodes:" + json + "}";
                            return nodesjson;
                        }
                        else
                            return msg(false, "操作失败，请联系管理员！");
                    }
                    else
                        return msg(false, "操作失败，请联系管理员！");
                }
                catch (Exception)
                {
                    return msg(false, "参数类型错误");
                }
            }
            else if (typename == "delete")
            {
                try
                {
                    // Delete takes its GUID from the query, not from a form field as add and edit
                    // do.
                    var GUID = Q("GUID");
                    if (GUID == "")
                    {
                        return msg(false, "异常操作");
                    }


                    // A false result from DeleMenu gives a failure reply, and an exception gives
                    // the parameter-type reply. The log entry is written only on success.
                    if (SqlDataProvider.DeleMenu(GUID))
                    {

                        InsertLog(SessionUserName ?? "", IP ?? "", "菜单操作", "删除菜单,GUID：" + GUID, "");
                        return msg(true, "");
                    }
                    else
                        return msg(false, "删除失败，请联系管理员！");
                }
                catch (Exception)
                {
                    return msg(false, "参数类型错误");
                }
            }

            return msge;
        }

        [HttpPost]
        public string getonlineuser()
        {
            // A null or empty online list returns msgno without building a table.
            if (SystemCodeInfo.UserOnlineList == null || SystemCodeInfo.UserOnlineList.Count == 0) return msgno;
            ds = new DataSet();
            DataTable onlinetable = new DataTable();
            onlinetable.Columns.Add("用户名");
            onlinetable.Columns.Add("姓名");
            onlinetable.Columns.Add("部门");
            onlinetable.Columns.Add("最后在线时间");
            onlinetable.Columns.Add("default_操作");
            onlinetable.Columns.Add("状态");
            // Every added dictionary entry uses the column name as both key and value, one entry
            // per displayed column.
            dictionary.Add("状态", "状态");
            dictionary.Add("用户名", "用户名");
            dictionary.Add("姓名", "姓名");
            dictionary.Add("部门", "部门");
            dictionary.Add("最后在线时间", "最后在线时间");
            dictionary.Add("default_操作", "default_操作");
            foreach (string key in SystemCodeInfo.UserOnlineList.Keys)
            {
                DataRow dr = onlinetable.NewRow();
                dr["用户名"] = key;
                dr["姓名"] = SystemCodeInfo.UserOnlineList[key].Name;
                dr["部门"] = SystemCodeInfo.UserOnlineList[key].Department;
                dr["最后在线时间"] = SystemCodeInfo.UserOnlineList[key].imworktime;
                // The operation cell calls the page's unline function with the user key, which
                // leads to unonlineuser.
                dr["default_操作"] = "<a href=javascript:unline('" + key + "')>强制下线</a>";
                // An empty Session_ID is shown as 即将下线. That is the state unonlineuser sets when
                // it forces a user offline.
                if ((SystemCodeInfo.UserOnlineList[key].Session_ID ?? "") == "")
                    dr["状态"] = "即将下线";
                else
                    dr["状态"] = "正常";

                onlinetable.Rows.Add(dr);
            }
            // The table is placed in the inherited ds before write runs.
            ds.Tables.Add(onlinetable);
            return write(false, "");
        }
        [HttpPost]
        public string unonlineuser()
        {
            // An empty user value returns msge.
            String user = Q("user");
            if (user == "") return msge;
            // Matches the user key case-insensitively. It clears only the first match's Session_ID
            // and does not remove the entry, so getonlineuser afterwards lists that user as 即将下线.
            // No match returns msgno.
            foreach (string key in SystemCodeInfo.UserOnlineList.Keys)
            {
                if (key.ToUpper() == user.ToUpper())
                {
                    SystemCodeInfo.UserOnlineList[key].Session_ID = "";
                    return msg(true, "");
                }
            }
            return msgno;
        }
        [HttpPost]
        public string GetItem()
        {
            // Loads every alert-setting row, newest ID first, into ds. The dictionary entries name
            // the five columns passed on to write.
            string sql = "select  *  from YJsetting where 1=1 order by ID desc";
            ds = DBUtility.SQLCommon.DataSetSQL(sql);
            dictionary.Add("minrl", "minrl");
            dictionary.Add("smtp", "smtp");
            dictionary.Add("username", "username");
            dictionary.Add("password", "password");
            dictionary.Add("admin", "admin");
            return write(false, "");
        }

        [HttpPost]
        public string AddItem()
        {
            long result;
            string minrl = F("minrl");

            string smtp = F("smtp");
            string username = F("username");
            string password = F("password");
            string admin = F("admin");
            Dictionary<string, string> d = new Dictionary<string, string>();
            // Each new row gets a fresh GUID. The keys and values are passed to AddDataInfo as
            // parallel arrays built from the same dictionary, so the order of the two arrays
            // matches.
            d.Add("guid", Guid.NewGuid().ToString());
            d.Add("minrl", minrl);
            d.Add("smtp", smtp);
            d.Add("username", username);
            d.Add("password", password);
            d.Add("admin", admin);
            result = DBUtility.SQLCommon.AddDataInfo(d.Keys.ToArray(), d.Values.ToArray(), "YJsetting", "ID", "");
            if (result > 0)
            {
                // A result greater than zero counts as success. The log text treats minrl as the
                // server disk-capacity alert threshold in GB.
                InsertLog(um.UserName, IP, "预警设置", "将服务器硬盘容量预警设置为" + minrl + "GB", "");
                return msg(true, "");
            }
            return msg(false, "添加失败");
        }

        /// <summary>
        /// 设置快捷菜单
        /// </summary>
        /// <returns></returns>
        public string setshutcut()
        {
            var type = Q("type");
            var id = Q("id");
            // The id is expected in prefix_guid form, and only the part after the first underscore
            // is kept: "la_ABC" becomes "ABC". An id without an underscore throws
            // IndexOutOfRangeException here.
            id = id.Split('_')[1];
            DataSet menuds = DBUtility.SQLCommon.DataSetSQL("select * from " + DBUtility.GetSetting.mainMenu + " where guid='" + id.Replace("'", "''") + "'");
            // A missing or empty result for the menu GUID returns msgno before type is looked at.
            if (!(menuds != null && menuds.Tables.Count > 0) || menuds.Tables[0].Rows.Count == 0)
                return msgno;
            if (type == "add")
            {
                DataRow menurow = menuds.Tables[0].Rows[0];
                // Appends the menu GUID to the stored list, then rebuilds the list without empty
                // entries or any copy of id, compared case-insensitively, and puts the upper-cased
                // id at the end. For example, ",A,B," with id "b" gives ",A,,B,": B moves to the
                // end, and the empty item is skipped on later reads.
                string shortcuts = um.Userds.Tables[0].Rows[0]["快捷菜单"]?.ToString() + "," + menurow["guid"]?.ToString() + ",";
                string newshortcuts = "";
                string[] shortcutlist = shortcuts.Split(',');
                foreach (string item in shortcutlist)
                {
                    if (item == "") { continue; }
                    if (item.ToUpper() == id.ToUpper()) { continue; }
                    newshortcuts = newshortcuts + item + ",";
                }
                newshortcuts = "," + newshortcuts + "," + id.ToUpper() + ",";

                // Single quotes are doubled in both values. On success the cached copy in
                // um.Userds is updated, so later calls in the same session see the new list
                // without reloading it.
                var csql = " UPDATE usermng SET 快捷菜单='" + newshortcuts.Replace("'", "''") + "'  where 登录名='" + SessionUserName?.Replace("'", "''") + "'";

                var x = DBUtility.SQLCommon.ExecuteSQL(csql);

                if (x > 0)
                {
                    um.Userds.Tables[0].Rows[0]["快捷菜单"] = newshortcuts;
                    string icons = menurow["image"]?.ToString() ?? "";
                    if (icons == "")
                        icons = "defaultbig.png";
                    // Returns an HTML list item for the new shortcut. Its icon falls back to
                    // defaultbig.png, and its remove link passes the a_ and div_ ids to the page's
                    // removeShut function.
                    string result = "  <li id=\"la_" + menurow["guid"]?.ToString() + "\" fid=\"div_" + menurow["father_guid"]?.ToString() + "\"> <img src=\"/images/menu/" + icons + "\" /> <a id=\"a_" + menurow["guid"]?.ToString() + "\" href=\"javascript:removeShut('a_" + menurow["guid"]?.ToString() + "','div_" + menurow["father_guid"]?.ToString() + "');\" class=\"del\">-</a><span>" + menurow["说明"]?.ToString() + "</span></li> ";
                    return result;
                }
                else
                    return msge;
            }
            else if (type == "del")
            {
                // Deleting removes every entry equal to id, ignoring case, and keeps the leading
                // comma. For example, ",A,B," with id "a" becomes ",B,".
                string shortcuts = um.Userds.Tables[0].Rows[0]["快捷菜单"]?.ToString() ?? "";
                string newshortcuts = "";
                string[] shortcutlist = shortcuts.Split(',');
                foreach (string item in shortcutlist)
                {
                    if (item == "") { continue; }
                    if (item.ToUpper() == id.ToUpper()) { continue; }
                    newshortcuts = newshortcuts + item + ",";
                }
                newshortcuts = "," + newshortcuts;

                var csql = " UPDATE usermng SET 快捷菜单='" + newshortcuts.Replace("'", "''") + "'  where 登录名='" + SessionUserName?.Replace("'", "''") + "'";
                var x = DBUtility.SQLCommon.ExecuteSQL(csql);
                if (x > 0)
                {
                    um.Userds.Tables[0].Rows[0]["快捷菜单"] = newshortcuts;
                    // This branch replies with the plain text "OK" or "移除失败", not through msg.
                    return "OK";
                }
                else return "移除失败";

            }
            else return msge;



        }

        /// <summary>
        /// 生成流程图片
        /// </summary>
        /// <returns></returns>
        public IActionResult getimg()
        {
            string guid = "";
            string bh = "";

            // When both mid and bh are given, mid wins and bh is used only when mid is empty.
            if (Q("mid") != null)
                guid = Q("mid");
            if (Q("bh") != null)
                bh = Q("bh");
            if (string.IsNullOrEmpty(guid) && string.IsNullOrEmpty(bh))
                return ReturnFile("参数错误");

            DataSet mapds = null;
            if (guid != "")
            {
                // Looks up the flow directory row by Guid or by BH. No row gives the same "参数错误"
                // file reply as missing parameters.
                mapds = DBUtility.SQLCommon.GetDataInfo("EvraroMapDirectory", "Guid", guid, "ID");
            }
            else if (bh != "")
            {
                mapds = DBUtility.SQLCommon.GetDataInfo("EvraroMapDirectory", "BH", bh, "ID");
            }
            if (!(mapds != null && mapds.Tables[0] != null) || mapds.Tables[0].Rows.Count == 0)
                return ReturnFile("参数错误");
            string mapKey = mapds.Tables[0].Rows[0]["Guid"].ToString();
            // bh is replaced with the stored BH, so the map is always fetched by BH even when the
            // request supplied only mid.
            bh = mapds.Tables[0].Rows[0]["BH"]?.ToString() ?? "";
            KeyWord k = SystemCodeInfo.getMap(bh);
            // When no map is registered for the BH, the action returns null, not a file.
            if (k == null)
                return null;
            EvraroFlowNet.OutPut.FlowExport exportFlow = new EvraroFlowNet.OutPut.FlowExport(k.value, true);

            // The model index passed to ExportImage is the BH. The font and row spacing come from
            // the Print settings under the upper-cased keys FONTSPACE and FONTROWSPACE.
            var image = exportFlow.ExportImage("{data: [{modelIndex: '" + bh + "'}]}"
                , SystemCodeInfo.getMainValue("Print", "FontSpace".ToUpper(), "value"), SystemCodeInfo.getMainValue("Print", "FontRowSpace".ToUpper(), "value"));
            // The rendered image is converted to bytes and returned as a file named 1.png.
            return ReturnFile(GetByteImage(image), "", "1.png");
        }
    }
}
