/*
 * Checks the user-picker endpoints against the three seeded users. Zhang, Li and Wang are the
 * exact objects the endpoints emit, so comparing whole arrays also fixes their order, which is by
 * ID and so by insertion. The deptmembers and query_membershtml level filters apply only while the
 * Main setting 密级过滤 is "1", and each test restores that setting.
 */
using System.Net.Http;
using System.Text.Json;
using Xunit;
using static FenteRix.Tests.App;

namespace FenteRix.Tests
{
    [Collection("app")]
    public class SelectUserTests
    {
        /// <summary>
        /// Fields come in the order department, username, name.
        /// </summary>
        private const string Zhang = "{\"department\":\"办公室\",\"username\":\"t_zhang\",\"name\":\"张三\"}";
        private const string Li = "{\"department\":\"办公室\",\"username\":\"t_li\",\"name\":\"李四\"}";
        private const string Wang = "{\"department\":\"财务处\",\"username\":\"t_wang\",\"name\":\"王五\"}";
        private readonly HttpClient client;

        public SelectUserTests(App app)
        {
            client = app.Browser();
        }

        [Fact]
        public void sdgetuser_finds_the_user_by_session_or_by_ip()
        {
            // With no session and no online user at that ip, the answer is empty.
            Assert.Equal("", Get(client, "/SelectUser/sdgetuser?ip=none"));
            Login(client, "t_wang");
            Assert.Equal("t_wang", Get(client, "/SelectUser/sdgetuser"));
            // A plain HttpClient carries no session cookie, so the user is found by ip. Other
            // tests log in from the same address, so only the IP is checked, not the name.
            string byIp = Get(new HttpClient { BaseAddress = client.BaseAddress }, "/SelectUser/sdgetuser?ip=127.0.0.1");
            Assert.Equal("127.0.0.1", SystemCodeInfo.UserOnlineList[byIp].IP);
        }

        [Fact]
        public void getUserInfo_lists_the_named_users()
        {
            // This reply uses unquoted keys and single quotes, and an empty namelist gives an
            // empty data array.
            Assert.Equal("{success:true,data:[{department:'办公室',username:'t_zhang',name:'张三'},{department:'财务处',username:'t_wang',name:'王五'}]}",
                Post(client, "/SelectUser/getUserInfo", "namelist", "t_zhang,t_wang"));
            Assert.Equal("{success:true,data:[]}", Post(client, "/SelectUser/getUserInfo", "namelist", ""));
        }

        [Fact]
        public void query_membershtml_finds_users_by_parts_of_their_names_above_the_level_when_set()
        {
            Assert.Equal("[" + Zhang + "]", Get(client, "/SelectUser/query_membershtml?name=%E5%BC%A0&username=t_zh"));
            // When nothing matches, the query is echoed as name--username with & escaped.
            Assert.Contains("查询：<font style=\"color:Red\">张--t_&amp;li</font><br/>&nbsp;没有查询到相似的用户", Get(client, "/SelectUser/query_membershtml?name=%E5%BC%A0&username=t_%26li"));
            string old = Setting("密级过滤", "1");
            try
            {
                // With the filter on and sl=2, levels 2 and 3 pass and t_li (level 1) drops. The
                // empty name matches everyone.
                Assert.Equal("[" + Zhang + "," + Wang + "]", Get(client, "/SelectUser/query_membershtml?name=&username=t_&sl=2"));
            }
            finally
            {
                Setting("密级过滤", old);
            }
        }

        [Fact]
        public void deptmembers_lists_a_department_filtered_by_secret_level_when_set()
        {
            // With the filter off, sl is ignored and both users of the unit come back.
            Assert.Equal("[" + Zhang + "," + Li + "]", Get(client, "/SelectUser/deptmembers?department=%E5%8A%9E%E5%85%AC%E5%AE%A4&sl=2"));
            string old = Setting("密级过滤", "1");
            try
            {
                Assert.Equal("[" + Zhang + "]", Get(client, "/SelectUser/deptmembers?department=%E5%8A%9E%E5%85%AC%E5%AE%A4&sl=2"));
                // The value ends in the seeded code B01, and the result shows a lookup by code.
                // sl=1 keeps both users there, and ex removes t_zhang.
                Assert.Equal("[" + Li + "]", Get(client, "/SelectUser/deptmembers?department=%E4%BB%A3%E7%A0%81B01&sl=1&ex=t_zhang"));
                // mode=muti with f=1 gives HTML options labelled name(phone).
                Assert.Contains("<option value=\"t_zhang\">张三(123)</option>", Get(client, "/SelectUser/deptmembers?department=%E5%8A%9E%E5%85%AC%E5%AE%A4&sl=2&mode=muti&f=1"));
            }
            finally
            {
                Setting("密级过滤", old);
            }
        }

        [Fact]
        public void roles_shows_a_row_per_role_and_departments_with_a_star()
        {
            string answer = Get(client, "/SelectUser/roles?s=%E7%A7%91%E9%95%BF%2C%E7%BC%BA%E7%9C%81%40%E5%8A%9E%E5%85%AC%26%E5%AE%A4");
            Assert.StartsWith("{success:true,data:\"", answer);
            // The wrapper is not JSON, so its prefix is rewritten to a quoted key before the HTML
            // string is parsed.
            string data = JsonDocument.Parse(answer.Replace("{success:true,data:", "{\"data\":")).RootElement.GetProperty("data").GetString();
            Assert.StartsWith("<table", data);
            Assert.Contains("title=\"科长\">科长</td>", data);
            // An entry of the form 缺省@unit becomes a row for that unit with a red star, and & is
            // escaped in both title and text.
            Assert.Contains("title=\"缺省@办公&amp;室\">部门：办公&amp;室<span style='color:Red;font-size:12pt;' title='办公&amp;室的缺省'>*</span>", data);
        }

        [Fact]
        public void rolemembers_lists_the_holders_of_a_role_in_a_department_above_the_level()
        {
            // A bare role matches every user holding it, here t_zhang and t_wang.
            Assert.Equal("[" + Zhang + "," + Wang + "]", Get(client, "/SelectUser/rolemembers?role=%E7%A7%91%E9%95%BF"));
            // In role@department form only that unit is searched, and sl=2 drops t_li even without
            // the filter setting.
            Assert.Equal("[" + Zhang + "]", Get(client, "/SelectUser/rolemembers?role=%E7%A7%91%E5%91%98%40%E5%8A%9E%E5%85%AC%E5%AE%A4&sl=2"));
            // 缺省@unit returns the users of that unit.
            Assert.Equal("[" + Wang + "]", Get(client, "/SelectUser/rolemembers?role=%E7%BC%BA%E7%9C%81%40%E8%B4%A2%E5%8A%A1%E5%A4%84"));
            Assert.Equal("[" + Li + "]", Get(client, "/SelectUser/rolemembers?role=%E7%A7%91%E5%91%98&ex=t_zhang"));
            // An unknown role gives one entry whose department field holds a red HTML message.
            JsonElement none = JsonDocument.Parse(Get(client, "/SelectUser/rolemembers?role=%E5%A4%84%26%E9%95%BF")).RootElement[0];
            Assert.Equal("<font style=\"color:Red\">处&amp;长</font>下无用户。", none.GetProperty("department").GetString());
        }
    }
}
