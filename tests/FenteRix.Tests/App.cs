/*
 * Starts the real program once on a Kestrel server with its own temporary database file, and seeds
 * three users who share one password. Tests reach it two ways: through HttpClients made by the
 * factory, and directly through the static SQLCommon and SystemCodeInfo. Because they share that
 * static state, parallel runs are switched off. Dispose stops the server and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using DBUtility;
using FenteRix;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenteRix.Tests
{
    /// <summary>
    /// 按Program启动的服务（Kestrel，环回地址），使用临时数据库文件；程序状态为静态，各测试共用
    /// </summary>
    public class App : IDisposable
    {
        public const string Password = "Fx@123456";
        /// <summary>
        /// A new GUID per App means no two runs share a database file.
        /// </summary>
        private readonly string dbPath = Path.Combine(Path.GetTempPath(), "fenterix-" + Guid.NewGuid() + ".db");
        private readonly WebApplicationFactory<Program> factory;

        public App()
        {
            // This overrides the program's FenteRix connection string, so every query the program
            // and the helpers run goes to dbPath.
            factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:FenteRix", "Data Source=" + dbPath));
            // Port 0 lets the operating system pick a free port.
            factory.UseKestrel(0);
            factory.StartServer();
            // Tests rely on these rows. They cover levels 1 to 3, unit codes B01 and C02, and the
            // roles 科长 and 科员, and all three users share one stored password digest.
            Sql("insert into usermng (登录名,姓名,密码,单位名称,单位代码,联系电话,密级,角色) values"
                + " ('t_zhang','张三',@p0,'办公室','B01','123',2,'科长,科员'),"
                + " ('t_li','李四',@p0,'办公室','B01','',1,'科员'),"
                + " ('t_wang','王五',@p0,'财务处','C02','555',3,'科长')", GetSetting.getMD5(Password, "MD5"));
        }

        /// <summary>
        /// 一个浏览器：自带Cookie
        /// </summary>
        public HttpClient Browser() => factory.CreateClient();

        /// <summary>
        /// .Result blocks on the call, and GetStringAsync throws on a non-success status.
        /// </summary>
        public static string Get(HttpClient client, string url) => client.GetStringAsync(url).Result;

        /// <summary>
        /// form alternates names and values, so an odd count runs past the array's end. Unlike Get,
        /// the body is returned whatever the status code.
        /// </summary>
        public static string Post(HttpClient client, string url, params string[] form)
        {
            var fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < form.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            return client.PostAsync(url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        public static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        public static int Sql(string sql, params object[] values) => SQLCommon.ExecuteSQL(sql, values);

        /// <summary>
        /// This is the first cell of the first row as text, and a query with no rows throws.
        /// </summary>
        public static string Scalar(string sql, params object[] values) => SQLCommon.DataSetSQL(sql, values).Tables[0].Rows[0][0].ToString();

        public static string Login(HttpClient client, string user, string password = Password, string referer = null)
        {
            return CheckUser(client, user, password, referer).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The Referer is resolved against BaseAddress because the header must be an absolute URI.
        /// </summary>
        public static HttpResponseMessage CheckUser(HttpClient client, string user, string password = Password, string referer = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/CLogin/CheckUser")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "txUserName", B64(user) }, { "txPassWord", B64(password) } })
            };
            if (referer != null)
                request.Headers.Referrer = new Uri(client.BaseAddress, referer);
            return client.SendAsync(request).Result;
        }

        /// <summary>
        /// 改一项Main设置并重新载入，返回原值
        /// </summary>
        public static string Setting(string name, string value)
        {
            // The program reads settings from the static SysinfoDs, so the new value is seen only
            // after it is reloaded. Callers restore the old value in finally.
            string old = SystemCodeInfo.getMainValue("Main", name, "value");
            SqlDataProvider.InsertOrUpdateSystemSet(name, value, "Main");
            SystemCodeInfo.SysinfoDs = SqlDataProvider.GetAllSystemValue();
            return old;
        }

        /// <summary>
        /// This is the literal reply text the controllers give. It is not JSON, and text is
        /// inserted unescaped.
        /// </summary>
        public static string Msg(bool success, string text) => "{success:" + (success ? "true" : "false") + ",msg:{text:'" + text + "'}}";

        public void Dispose()
        {
            factory.Dispose();
            // The file is deleted after the server has stopped.
            File.Delete(dbPath);
        }
    }

    /// <summary>
    /// Every class marked [Collection("app")] receives this one shared App instance.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<App>
    {
    }
}
