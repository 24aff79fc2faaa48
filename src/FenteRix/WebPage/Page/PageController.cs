/*
 * Base controller that sets up per-request state before each action. OnActionExecuting records the
 * client IP, refreshes the caller's online entry, and sets um and SessionUserName. It also logs
 * out users whose online entry has lost its session id. The helpers read query, form and session
 * values, using "" for anything missing. msg builds the reply string that DefaultLogin and
 * AjaxController return.
 */
using System;
using FenteRix;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using UserMngInfo;

namespace WebPage.Page
{
    /// <summary>
    /// 页面控制器基类：请求参数、会话与当前在线用户
    /// </summary>
    public class PageController : Controller
    {
        /// <summary>
        /// 客户端IP
        /// </summary>
        protected string IP { get; set; }
        /// <summary>
        /// 会话中的登录名
        /// </summary>
        protected string SessionUserName { get; set; }
        /// <summary>
        /// 当前在线用户，未登录为null
        /// </summary>
        protected UserMng um { get; set; }
        /// <summary>
        /// Reads form field "mac" first, then the query parameter "mac".
        /// </summary>
        protected string Mac => QueryString("", "mac");
        protected HttpContext cConnext => HttpContext;

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            IP = HttpContext.Connection.RemoteIpAddress?.ToString().Replace("::ffff:", "") ?? "";
            string userName = GetSession("UserName");
            // With no login in the session, the key "" is looked up.
            if (SystemCodeInfo.UserOnlineList.TryGetValue(userName, out UserMng online))
            {
                //已被强制下线
                if ((online.Session_ID ?? "") == "")
                {
                    // Removing the entry and clearing the session logs the user out.
                    // SessionUserName is read again below, so it becomes "" in that case.
                    SystemCodeInfo.UserOnlineList.Remove(userName);
                    HttpContext.Session.Clear();
                }
                else
                {
                    online.imworktime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Otherwise um stays null, which derived controllers treat as not logged in.
                    um = online;
                }
            }
            SessionUserName = GetSession("UserName");
            base.OnActionExecuting(context);
        }

        protected string Q(string name)
        {
            return Request.Query[name].ToString();
        }

        protected string F(string name)
        {
            // Reading Form on a non-form body throws, so such requests get "" here instead.
            return Request.HasFormContentType ? Request.Form[name].ToString() : "";
        }

        /// <summary>
        /// 先取表单中flag+name的值，无则取地址参数name
        /// </summary>
        protected string QueryString(string flag, string name)
        {
            string value = F(flag + name);
            // E.g. flag "q_" and name "id" read form field "q_id" and fall back to query "id".
            return value != "" ? value : Q(name);
        }

        protected string ReplacePath(string path)
        {
            path = path.Replace("\\", "/");
            // E.g. "a\\b" becomes "a/b/", while "a/b/" stays unchanged.
            return path.EndsWith("/") ? path : path + "/";
        }

        public static string msg(bool success, string text)
        {
            // Keys are unquoted and the text uses single quotes, so the result is a script literal
            // rather than strict JSON. Only single quotes are escaped, e.g. msg(false,"it's")
            // gives {success:false,msg:{text:'it\'s'}}.
            return "{success:" + (success ? "true" : "false") + ",msg:{text:'" + text.Replace("'", "\\'") + "'}}";
        }

        protected string GetSession(string key)
        {
            return HttpContext.Session.GetString(key) ?? "";
        }

        protected void SetSession(string key, string value)
        {
            HttpContext.Session.SetString(key, value);
        }
    }
}
