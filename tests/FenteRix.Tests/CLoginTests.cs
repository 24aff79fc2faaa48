/*
 * Exercises login and the online-user list over HTTP. Each test uses fresh browsers from the
 * shared App and sends its credentials Base64-encoded. It then checks the reply text, the
 * session's user through sdgetuser, and the static UserOnlineList. Tests that switch a Main
 * setting restore it in finally, because every test sees the same settings.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;
using static FenteRix.Tests.App;

namespace FenteRix.Tests
{
    [Collection("app")]
    public class CLoginTests
    {
        private readonly App app;

        public CLoginTests(App app)
        {
            this.app = app;
        }

        [Fact]
        public void GetWebPath_answers_the_ini_path_for_the_key_only()
        {
            HttpClient client = app.Browser();
            // Only this one key gets the ini path; any other key gets an empty string.
            Assert.Equal(AppContext.BaseDirectory.TrimEnd('/') + "/DangAnConfig.ini", Get(client, "/CLogin/GetWebPath?key=YOUR_WEB_INFO_KEY"));
            Assert.Equal("", Get(client, "/CLogin/GetWebPath?key=other"));
        }

        [Fact]
        public void IPAddress_answers_the_loopback_caller()
        {
            // The client connects to Kestrel over loopback, so the server sees 127.0.0.1.
            Assert.Equal("127.0.0.1", Get(app.Browser(), "/api/IPAddress"));
        }

        [Fact]
        public void CheckUser_logs_in_and_puts_the_user_online()
        {
            HttpClient client = app.Browser();
            // On success the message text is the page to go to next.
            Assert.Equal(Msg(true, "/Home/Index"), Login(client, "t_li"));
            Assert.Equal("t_li", Get(client, "/SelectUser/sdgetuser"));
            Assert.Contains("\"用户名\":\"t_li\",\"姓名\":\"李四\",\"部门\":\"办公室\"", Post(client, "/SystemSet/getonlineuser"));
            // The online list is keyed by login name and records the caller's IP.
            Assert.Equal("127.0.0.1", SystemCodeInfo.UserOnlineList["t_li"].IP);
        }

        [Fact]
        public void CheckUser_refuses_bad_input_and_reads_prefixed_fields()
        {
            HttpClient client = app.Browser();
            Assert.Equal(Msg(false, "账户或密码错误"), Login(client, "t_li", "wrong"));
            // An empty password is refused before it is checked.
            Assert.Equal(Msg(false, "请输入账户和密码"), Login(client, "t_li", ""));
            // "@@" is not valid Base64, so decoding fails.
            Assert.Equal(Msg(false, "解析异常"), Post(client, "/CLogin/CheckUser", "txUserName", "@@", "txPassWord", "x"));
            // defaultformpostvalue gives a prefix, here "p_", and the credentials are then read
            // from p_txUserName and p_txPassWord.
            Assert.Equal(Msg(true, "/Home/Index"), Post(client, "/CLogin/CheckUser", "defaultformpostvalue", "p_", "p_txUserName", B64("t_wang"), "p_txPassWord", B64(Password)));
            Assert.Equal("t_wang", Get(client, "/SelectUser/sdgetuser"));
        }

        [Fact]
        public void CheckUser_forbids_password_login_for_ordinary_users_only()
        {
            string old = Setting("禁止账户密码登录", "是");
            try
            {
                Assert.Equal(Msg(false, "请使用单点登录"), Login(app.Browser(), "t_li"));
                // admin is not seeded, yet it logs in with the same password, and it is exempt
                // from the ban.
                Assert.Equal(Msg(true, "/Home/Index"), Login(app.Browser(), "admin"));
            }
            finally
            {
                Setting("禁止账户密码登录", old);
            }
        }

        [Fact]
        public void CheckUser_keeps_administrators_and_users_on_their_own_login_pages()
        {
            string old = Setting("登录页面区分", "是");
            try
            {
                // With the setting on, the Referer path picks the page. /Login/Default is for
                // users and /Login/Admin is for administrators, and the query string and letter
                // case don't matter. Any other page, or no Referer, gives 登录页面异常.
                Assert.Equal(Msg(false, "请使用管理员登录页面"), Login(app.Browser(), "admin", referer: "/Login/Default"));
                Assert.Equal(Msg(true, "/Home/Index"), Login(app.Browser(), "t_li", referer: "/Login/Default?x=1"));
                Assert.Equal(Msg(false, "请使用用户登录页面"), Login(app.Browser(), "t_li", referer: "/login/admin"));
                Assert.Equal(Msg(true, "/Home/Index"), Login(app.Browser(), "admin", referer: "/Login/Admin"));
                Assert.Equal(Msg(false, "登录页面异常"), Login(app.Browser(), "admin", referer: "/Home/Index"));
                Assert.Equal(Msg(false, "登录页面异常"), Login(app.Browser(), "admin"));
            }
            finally
            {
                Setting("登录页面区分", old);
            }
        }

        [Fact]
        public void getUserSession_gives_a_one_time_code_for_the_sessions_key()
        {
            HttpClient client = app.Browser();
            Assert.Equal("NO", Get(client, "/CLogin/getUserSession?ckkey=x&user=t_wang"));
            // The CheckUser response sets a ckkey cookie, and Single throws unless exactly one is
            // set.
            string cookie = CheckUser(client, "t_wang").Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("ckkey="));
            // This skips the 6 characters of "ckkey=" and stops at the first ';', so "ckkey=abc;
            // path=/" gives "abc".
            string ckkey = cookie.Substring(6, cookie.IndexOf(';') - 6);
            string code = Get(client, "/CLogin/getUserSession?ckkey=" + ckkey + "&user=t_wang");
            Assert.True(Guid.TryParse(code, out _));
            // The returned GUID is the value stored in onetimecode.
            Assert.Equal(code, Scalar("select onetimecode from usermng where 登录名='t_wang'"));
            // NO comes back for a wrong key, an empty user or another user. It also comes back for
            // the right key sent from a browser without this session.
            Assert.Equal("NO", Get(client, "/CLogin/getUserSession?ckkey=wrong&user=t_wang"));
            Assert.Equal("NO", Get(client, "/CLogin/getUserSession?ckkey=" + ckkey + "&user="));
            Assert.Equal("NO", Get(client, "/CLogin/getUserSession?ckkey=" + ckkey + "&user=t_li"));
            Assert.Equal("NO", Get(app.Browser(), "/CLogin/getUserSession?ckkey=" + ckkey + "&user=t_wang"));
        }

        [Fact]
        public void unonlineuser_logs_the_user_out_at_its_next_request()
        {
            HttpClient user = app.Browser();
            HttpClient admin = app.Browser();
            Login(user, "t_zhang");
            // The admin browser never logs in. An empty user gives 操作失败 and an unknown one gives
            // 没有记录.
            Assert.Equal(Msg(false, "操作失败"), Post(admin, "/SystemSet/unonlineuser?user="));
            Assert.Equal(Msg(false, "没有记录"), Post(admin, "/SystemSet/unonlineuser?user=nobody"));
            Assert.Equal(Msg(true, ""), Post(admin, "/SystemSet/unonlineuser?user=t_zhang"));
            // The user is only marked 即将下线. Its next request, below, finds no user and takes it
            // off the list.
            Assert.Contains("\"状态\":\"即将下线\",\"用户名\":\"t_zhang\"", Post(admin, "/SystemSet/getonlineuser"));
            Assert.Equal("", Get(user, "/SelectUser/sdgetuser"));
            Assert.False(SystemCodeInfo.UserOnlineList.ContainsKey("t_zhang"));
        }
    }
}
