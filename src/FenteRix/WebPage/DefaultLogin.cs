/*
 * Handles a password login. It checks the credentials through Employee, records the user in
 * SystemCodeInfo.UserOnlineList, and stores the login name and a fresh key in the session. The
 * caller must set IP and cConnext first.
 */
using System;
using DBUtility;
using FenteRix;
using Microsoft.AspNetCore.Http;
using UserMngInfo;
using WebPage.Page;

namespace WebPage
{
    /// <summary>
    /// 账户密码登录
    /// </summary>
    public class DefaultLogin
    {
        public string IP { get; set; }
        public string Mac { get; set; }
        public HttpContext cConnext { get; set; }

        /// <summary>
        /// 验证账户密码，通过后记入在线用户和会话
        /// </summary>
        public string CheckLogin(string user, string password)
        {
            // The failure message goes back through PageController.msg, so the client always gets
            // the same reply shape.
            if (new Employee().Login(user, password, IP) <= 0)
                return PageController.msg(false, "账户或密码错误");
            // Replaces any earlier entry under this name, so a second login takes over the online
            // record with the new session id.
            SystemCodeInfo.UserOnlineList[user] = new UserMng(user) { IP = IP, Session_ID = cConnext.Session.Id, imworktime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
            cConnext.Session.SetString("UserName", user);
            // A new GUID each login; it goes both to the session and to the cookie of the same
            // name.
            string ckkey = Guid.NewGuid().ToString();
            cConnext.Session.SetString("ckkey", ckkey);
            cConnext.Response.Cookies.Append("ckkey", ckkey);
            // On success the message text carries the configured default page.
            return PageController.msg(true, GetSetting.defaultUrl);
        }
    }
}
