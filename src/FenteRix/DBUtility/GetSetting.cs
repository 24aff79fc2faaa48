/*
 * Reads application settings from the IConfiguration that Program assigns at startup. It builds
 * the SQLite connection string that SQLCommon opens on each call, and computes the MD5 digest used
 * for stored passwords. Every property reads the configuration at call time, so nothing is cached.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace DBUtility
{
    /// <summary>
    /// 系统配置，由Program在启动时传入appsettings
    /// </summary>
    public static class GetSetting
    {
        /// <summary>
        /// Must be assigned before any other member is read, or those reads throw; Program sets it
        /// before the database script runs.
        /// </summary>
        public static IConfiguration Configuration { get; set; }

        /// <summary>
        /// 数据库连接字符串，相对路径以程序目录为准
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(Configuration.GetConnectionString("FenteRix"));
                // Relative paths are anchored to the program directory, e.g. "App_Data/x.db"
                // becomes BaseDirectory/App_Data/x.db; Path.Combine returns an absolute DataSource
                // unchanged.
                builder.DataSource = Path.Combine(AppContext.BaseDirectory, builder.DataSource);
                return builder.ToString();
            }
        }
        /// <summary>
        /// 密码最小长度
        /// </summary>
        public static string CodeLength => Configuration["CodeLength"];
        /// <summary>
        /// 密码须含字符类别：1数字 s字母 -特殊字符 S大写字母
        /// </summary>
        public static string CodeString => Configuration["CodeString"];
        /// <summary>
        /// 新密码须与前几次密码不同
        /// </summary>
        public static string CodeDifferent => Configuration["CodeDifferent"];
        /// <summary>
        /// 登录后的默认页面
        /// </summary>
        public static string defaultUrl => Configuration["defaultUrl"];
        /// <summary>
        /// 菜单表名
        /// </summary>
        public static string mainMenu => Configuration["mainMenu"];

        /// <summary>
        /// 大写十六进制摘要
        /// </summary>
        public static string getMD5(string text, string type)
        {
            // The type argument does not affect the result; the digest is 32 uppercase hex
            // characters, which Employee.Login compares against the stored password column.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
