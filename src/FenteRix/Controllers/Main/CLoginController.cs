/*
 * Handles the login-page endpoints: a guarded config-path lookup, credential checking, and a
 * one-time login code. CheckUser reads the encoded account and password, decodes them, and applies
 * page, emptiness and login-policy rules in order. It then passes the credentials to
 * DefaultLogin.CheckLogin and returns that result unchanged. getUserSession depends on a "ckkey"
 * session value and the session user, both set elsewhere. It stores a new GUID in the usermng
 * table so the caller can use it as a one-time code.
 */
using System;
using DBUtility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using App_Code;
using WebPage;
using WebPage.Page;
using UserMngInfo;

namespace FenteRix.Controllers.Main
{
	/// <summary>
	/// Every action returns a plain string. Failures come back through msg(false, text) rather than
	/// as HTTP errors.
	/// </summary>
	public class CLoginController : PageController
	{
        /// <summary>
        /// 获取档案文件ini
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetWebPath()
        {
            // The path is returned only when the query key equals the constant below. Any other
            // value, including a missing key, gets an empty string.
            string key = Q("key");
            //实际文件路径
            if (key != "YOUR_WEB_INFO_KEY")
            {
                return "";
            }
            else
            {
                // The ini file name is appended straight to whatever ReplacePath returns, so that
                // result must already end in a path separator.
                string path = ReplacePath(AppDomain.CurrentDomain.BaseDirectory);
                return path + "DangAnConfig.ini";
            }
        }

        /// <summary>
        /// 执行登录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string CheckUser()
        {
            // The outer try catches anything the inner handlers let through and reports a generic
            // page error instead of throwing.
            try
            {
                //标志，默认表单传入，如果传入了此表单中的defaultformpostvalue则用该值做标志
                string flag = F("defaultformpostvalue");
                // The flag read from defaultformpostvalue is passed to QueryString together with
                // each field name, so both fields are read from the same source.
                string username = QueryString(flag, "txUserName");
                string userpassword = QueryString(flag, "txPassWord");
                string stype = Q("stype");

                //登录验证
                string defLogin;
                // Both fields arrive encoded. A malformed value makes the decode throw, which is
                // turned into a parse-error message before any other check runs.
                try
                {
                    //解码账户和密码
                    username = uncompileStr(username);
                    userpassword = uncompileStr(userpassword);
                }
                catch (Exception)
                {
                    return msg(false, "解析异常");
                }

                //密码策略
                defLogin = SystemCodeInfo.DefaultSecurityLevel;

                //登录页面判断
                if (SystemCodeInfo.LoginDifferent)
                {
                    string url = Uri.TryCreate(Request.Headers.Referer.ToString(), UriKind.Absolute, out Uri referer) ? referer.AbsolutePath : "";
                    //当前为默认登录页
                    if (url.ToLower() == "/login/default")
                    {
                        //管理员须使用管理员登录页面
                        if (username == AdminMemberInfo.Auditor.Mname ||
                            username == AdminMemberInfo.Admin.Mname ||
                            username == AdminMemberInfo.Security.Mname)
                        {
                            return msg(false, "请使用管理员登录页面");
                        }
                    }
                    else if (url.ToLower() == "/login/admin")
                    {
                        //非管理员须使用用户登录页面
                        if (!(username == AdminMemberInfo.Auditor.Mname ||
                            username == AdminMemberInfo.Admin.Mname ||
                            username == AdminMemberInfo.Security.Mname))
                        {
                            return msg(false, "请使用用户登录页面");
                        }
                    }
                    else
                    {
                        return msg(false, "登录页面异常");
                    }
                }
                //账户和密码不能为空
                if (username.Trim() == "" || userpassword.Trim() == "")
                {
                    // This check comes after the page check. A blank username posted from
                    // /login/admin is therefore rejected as a non-admin before it reaches this
                    // message.
                    return msg(false, "请输入账户和密码");
                }

                try
                {
                    //禁止账户密码登录时，非管理员须使用单点登录
                    if (!AdminMemberInfo.isACMember(username.Trim()))
                    {
                        // The single-sign-on restriction applies only when isACMember is false for
                        // the trimmed name. The config value must be exactly "是" to block the
                        // login.
                        if (SystemCodeInfo.getMainValue("Main", "禁止账户密码登录", "value") == "是")
                        {
                            return msg(false, "请使用单点登录");
                        }
                    }
                    DefaultLogin mLogin = new DefaultLogin();


                    if (IP == null || IP == "")
                    {
                        IP = cConnext.Connection.RemoteIpAddress.ToString().Replace("::ffff:", "");
                    }

                    // A failure while storing the IP in session is ignored so that login can still
                    // proceed.
                    try
                    {
                        SetSession("IP", IP);
                    }
                    catch
                    {
                    }

                    //--框架统一IP获取获取方式
                    mLogin.IP = IP;
                    //--框架统一MAC获取方式
                    mLogin.Mac = Mac ?? "";

                    //--框架统一cConnext获取方式
                    mLogin.cConnext = HttpContext;
                    // The login object gets IP, Mac and the HttpContext before CheckLogin runs.
                    // Its string result is returned to the client as-is.
                    string sR = mLogin.CheckLogin(username.Trim(), userpassword.Trim() ?? "");

                    return sR;

                }
                catch (Exception err)
                {
                    // Exceptions from the policy lookup or from CheckLogin are logged twice,
                    // through Error and WebParam.AddJson, then reported as a configuration error.
                    new Error(err.Message, "");
                    //写配置错误入日志
                    WebParam.AddJson(err.ToString(), um, Request, Response);
                    return msg(false, "系统配置异常");
                }
            }
            catch (Exception ex2)
            {
                // Reached only by exceptions outside the inner try, such as a failure while
                // reading the request fields.
                WebParam.AddJson(ex2.ToString(), um, Request, Response);
                return msg(false, "网页异常");
            }
        }

        /// <summary>
        /// 校验session中的ckkey与用户，通过后生成一次性登录码写入用户表并返回，否则返回NO。
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string getUserSession()
        {
            // With no ckkey in session, nothing else is checked.
            if (GetSession("ckkey") == "")
            {
                return "NO";
            }
            string ckkey = Q("ckkey") ?? "";
            string user = Q("user") ?? "";
            // The key compares case-insensitively; for example, "ab12" matches a session value of
            // "AB12". The user must equal SessionUserName exactly, so a caller can only get a code
            // for its own session user.
            if ((ckkey == "") || ((ckkey.ToUpper() != GetSession("ckkey").ToUpper())) || (user == "") || (user != SessionUserName))
            {
                return "NO";
            }
            else
            {
                string onetimecode = Guid.NewGuid().ToString();
                // The new GUID is written to the onetimecode column of the usermng row whose 登录名
                // equals the user. An update count of zero means no row matched, and "NO" is
                // returned instead of the code.
                int count = SQLCommon.UpdateDataInfo(new string[] { "onetimecode" }, new string[] { onetimecode }, "usermng", "登录名", user);
                if (count > 0)
                {
                    return onetimecode;
                }
                return "NO";
            }
        }

		/// <summary>
		/// 解密
		/// </summary>
		/// <param name="code">已被Base64编码的字符串</param>
		/// <returns></returns>
		string uncompileStr(string code)
		{
			// Decoding is delegated entirely to Decrypt.Base64Decode. Whatever that call throws
			// propagates to the catch in CheckUser.
			return Decrypt.Base64Decode(code);
		}
	}
}
