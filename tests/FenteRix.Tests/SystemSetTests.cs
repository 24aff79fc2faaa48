/*
 * Drives the settings endpoints: password changes against the policy and history, main-page texts,
 * the menu tree, disk warning settings, shortcut menus and the flow image. Password tests each
 * make their own user with NewUser, so their changes and history stay apart. The client is logged
 * in only where a test calls Login.
 */
using System;
using System.Net.Http;
using DBUtility;
using Xunit;
using static FenteRix.Tests.App;

namespace FenteRix.Tests
{
    [Collection("app")]
    public class SystemSetTests
    {
        private readonly HttpClient client;

        public SystemSetTests(App app)
        {
            client = app.Browser();
        }

        private static string NewUser()
        {
            // Eight hex characters of a new GUID keep each login name unique.
            string name = "t_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Sql("insert into usermng (登录名,姓名,密码,单位名称) values (@p0,'测试',@p1,'测试处')", name, GetSetting.getMD5(Password, "MD5"));
            return name;
        }

        private string Change(string action, string user, string old, string n2, string n3 = null)
        {
            // All three passwords go Base64-encoded, and the confirmation n3 defaults to n2.
            return Post(client, "/SystemSet/" + action, "user", user, "o", B64(old), "n2", B64(n2), "n3", B64(n3 ?? n2));
        }

        [Fact]
        public void changeMyPass_sets_the_new_password_and_logs_it()
        {
            string user = NewUser();
            // With type=first the reply text is the next page. Without it, as below, the text is
            // empty.
            Assert.Equal(Msg(true, "/Home/Index"), Change("changeMyPass?type=first", user, Password, "Ab#12345"));
            Assert.Equal(GetSetting.getMD5("Ab#12345", "MD5"), Scalar("select 密码 from usermng where 登录名=@p0", user));
            Assert.Equal("1", Scalar("select count(*) from VAllSysEventLog where 用户=@p0 and 任务类别='修改密码'", user));
            Assert.Equal(Msg(true, ""), Change("changeMyPass", user, "Ab#12345", "Cd#12345"));
        }

        [Fact]
        public void changeMyPass_refuses_what_the_policy_forbids()
        {
            string user = NewUser();
            // SysLog is shared, so the count is taken first. Each of the eight refusals below adds
            // one 修改密码失败 row.
            int failures = int.Parse(Scalar("select count(*) from SysLog where 内容='修改密码失败'"));
            Assert.Equal(Msg(false, "操作失败，原密码错误。"), Change("changeMyPass", user, "wrong", "Ab#12345"));
            Assert.Equal(Msg(false, "失败，两次输入密码须相同"), Change("changeMyPass", user, Password, "Ab#12345", "Ab#12346"));
            // A single space counts as empty.
            Assert.Equal(Msg(false, "失败，新密码不能为空"), Change("changeMyPass", user, Password, " "));
            Assert.Equal(Msg(false, "失败，密码长度须大于8"), Change("changeMyPass", user, Password, "Ab#1"));
            Assert.Equal(Msg(false, "失败，新密码须含有数字"), Change("changeMyPass", user, Password, "Abc#defg"));
            Assert.Equal(Msg(false, "失败，新密码须含有字母"), Change("changeMyPass", user, Password, "1234#567"));
            Assert.Equal(Msg(false, "失败，新密码须含有特殊符号"), Change("changeMyPass", user, Password, "Abc12345"));
            Assert.Equal(Msg(false, "失败，新密码不能和原密码一样"), Change("changeMyPass", user, Password, Password));
            Assert.Equal((failures + 8).ToString(), Scalar("select count(*) from SysLog where 内容='修改密码失败'"));
        }

        [Fact]
        public void changeMyPass_refuses_one_of_the_last_CodeDifferent_passwords()
        {
            string user = NewUser();
            Change("changeMyPass", user, Password, "Pw#00001");
            Change("changeMyPass", user, "Pw#00001", "Pw#00002");
            // After Password, Pw#00001 and Pw#00002, reuse of Pw#00001 is refused, and the limit 3
            // shows in the message. Once Pw#00003 and Pw#00004 are set, the last three no longer
            // include it.
            Assert.Equal(Msg(false, "失败，密码应与前【3】次密码不同"), Change("changeMyPass", user, "Pw#00002", "Pw#00001"));
            Change("changeMyPass", user, "Pw#00002", "Pw#00003");
            Change("changeMyPass", user, "Pw#00003", "Pw#00004");
            Assert.Equal(Msg(true, ""), Change("changeMyPass", user, "Pw#00004", "Pw#00001"));
        }

        [Fact]
        public void changeUserPass_takes_an_empty_old_password_as_the_initial_one()
        {
            string user = NewUser();
            // The empty old password is taken as the seeded Password, so reusing it is refused as
            // unchanged.
            Assert.Equal(Msg(false, "失败，新密码不能和原密码一样"), Change("changeUserPass", user, "", Password));
            Assert.Equal(Msg(true, ""), Change("changeUserPass", user, "", "Ab#12345"));
            Assert.Equal(GetSetting.getMD5("Ab#12345", "MD5"), Scalar("select 密码 from usermng where 登录名=@p0", user));
        }

        [Fact]
        public void MainInterface_save_stores_and_reloads_the_custom_texts()
        {
            // The value is already percent-encoded and FormUrlEncodedContent encodes it again. The
            // stored 你好 shows the server decodes it once more. Saving twice leaves one row.
            Assert.Equal(Msg(true, ""), Post(client, "/SystemSet/MainInterface_save", "tbxWelCome", "%E6%AC%A2%E8%BF%8E", "tbxName", "FenteRix"));
            Assert.Equal(Msg(true, ""), Post(client, "/SystemSet/MainInterface_save", "tbxWelCome", "%E4%BD%A0%E5%A5%BD", "tbxName", "FenteRix"));
            Assert.Equal("你好", SystemCodeInfo.getMainValue("自定义", "欢迎用语", "value"));
            Assert.Equal("1", Scalar("select count(*) from SystemSet where 名称='欢迎用语'"));
        }

        [Fact]
        public void menu_MenuSave_adds_edits_and_deletes_what_LoadMenuItem_shows()
        {
            // Name/value pairs; FatherGUID 0 puts the item at the top level.
            string[] menu = { "FatherGUID_Tb", "0", "Name_Tb", "办公", "Url_Tb", "/oa", "Image_Tb", "", "Rb_enable", "Rb_enable_y", "tbxFunctionCode", "10", "txtFunctionSysCode", "OA", "tbxSerNum", "1" };
            Assert.Equal(Msg(true, ""), Post(client, "/SystemSet/menu_MenuSave?type=add", menu));
            string father = Scalar("select GUID from mainMenu where 说明='办公'");
            // An empty guid lists the top level, and a guid with no children gives 没有记录.
            Assert.Contains("\"GUID\":\"" + father + "\"", Get(client, "/SystemSet/LoadMenuItem?guid="));
            Assert.Equal(Msg(false, "没有记录"), Get(client, "/SystemSet/LoadMenuItem?guid=" + father));

            // The same array is reused to add a child under the new item.
            menu[1] = father;
            menu[3] = "公文";
            Post(client, "/SystemSet/menu_MenuSave?type=add", menu);
            string child = Scalar("select GUID from mainMenu where Father_GUID=@p0", father);
            string children = Get(client, "/SystemSet/LoadMenuItem?guid=" + father);
            Assert.Contains("\"说明\":\"公文\"", children);
            // Rb_enable_y shows as 是, and an item without children is a leaf.
            Assert.Contains("\"isLeaf\":\"true\"", children);
            Assert.Contains("\"ISENABLED\":\"是\"", children);

            // An edit replies with the updated nodes, and canUse n turns the item off.
            string edited = Post(client, "/SystemSet/menu_MenuSave?type=edit", "GUID_Tb", child, "Name_Tb", "收文", "canUse", "n", "tbxFunctionCode", "11", "tbxSerNum", "2");
            Assert.StartsWith("{success:true,msg:{text:''},nodes:[{", edited);
            Assert.Contains("\"ISENABLED\":\"否\"", Get(client, "/SystemSet/LoadMenuItem?guid=" + father));

            Assert.Equal(Msg(true, ""), Post(client, "/SystemSet/menu_MenuSave?type=delete&GUID=" + child));
            Assert.Equal(Msg(false, "没有记录"), Get(client, "/SystemSet/LoadMenuItem?guid=" + father));
            // Deleting the same GUID a second time fails.
            Assert.Equal(Msg(false, "删除失败，请联系管理员！"), Post(client, "/SystemSet/menu_MenuSave?type=delete&GUID=" + child));
        }

        [Fact]
        public void menu_MenuSave_refuses_bad_fields()
        {
            Assert.Equal(Msg(false, "菜单名不能为空"), Post(client, "/SystemSet/menu_MenuSave?type=add", "Name_Tb", "", "tbxFunctionCode", "1"));
            Assert.Equal(Msg(false, "功能编号不能为空"), Post(client, "/SystemSet/menu_MenuSave?type=edit", "GUID_Tb", "x", "Name_Tb", "a", "tbxFunctionCode", ""));
            // A non-numeric serial number is refused.
            Assert.Equal(Msg(false, "参数类型错误"), Post(client, "/SystemSet/menu_MenuSave?type=add", "Name_Tb", "a", "tbxFunctionCode", "1", "tbxSerNum", "x"));
        }

        [Fact]
        public void AddItem_and_GetItem_keep_the_warning_settings_newest_first()
        {
            // The SysLog row checked at the end records this change.
            Login(client, "admin");
            Assert.Equal(Msg(true, ""), Post(client, "/SystemSet/AddItem", "minrl", "10", "smtp", "smtp.local", "username", "u", "password", "p", "admin", "a"));
            Assert.Equal(Msg(true, ""), Post(client, "/SystemSet/AddItem", "minrl", "20", "smtp", "smtp.local", "username", "u", "password", "p", "admin", "a"));
            Assert.StartsWith("{\"total\":", Post(client, "/SystemSet/GetItem"));
            // GetItem lists the newest setting, minrl 20, ahead of 10.
            Assert.Contains("\"data\":[{\"minrl\":\"20\",\"smtp\":\"smtp.local\",\"username\":\"u\",\"password\":\"p\",\"admin\":\"a\"},{\"minrl\":\"10\"", Post(client, "/SystemSet/GetItem"));
            Assert.Equal("将服务器硬盘容量预警设置为20GB", Scalar("select 内容 from SysLog where 类型='预警设置' order by ID desc limit 1"));
        }

        [Fact]
        public void setshutcut_adds_and_removes_a_shortcut_menu()
        {
            string user = NewUser();
            Login(client, user);
            string guid = Guid.NewGuid().ToString();
            // The menu row is inserted directly. The id "a_"+guid comes back as li id "la_"+guid,
            // fid is "div_" plus the Father_GUID, and the image is under /images/menu/.
            Sql("insert into mainMenu (GUID,Father_GUID,说明,image) values (@p0,'0','快捷','q.png')", guid);
            string li = Get(client, "/SystemSet/setshutcut?type=add&id=a_" + guid);
            Assert.Contains("<li id=\"la_" + guid + "\" fid=\"div_0\"> <img src=\"/images/menu/q.png\" />", li);
            // The shortcut column holds the GUID in upper case.
            Assert.Contains(guid.ToUpper(), Scalar("select 快捷菜单 from usermng where 登录名=@p0", user));
            Assert.Equal("OK", Get(client, "/SystemSet/setshutcut?type=del&id=a_" + guid));
            Assert.DoesNotContain(guid.ToUpper(), Scalar("select 快捷菜单 from usermng where 登录名=@p0", user));
            Assert.Equal(Msg(false, "没有记录"), Get(client, "/SystemSet/setshutcut?type=add&id=a_none"));
        }

        [Fact]
        public void getimg_draws_the_map_of_a_number_or_guid()
        {
            // insert or ignore keeps an existing map-1 row. The content has two lines.
            Sql("insert or ignore into EvraroMapDirectory (Guid,BH,VersionID,Content) values ('map-1','BH001','1','开始\n结束')");
            HttpResponseMessage byBh = client.GetAsync("/SystemSet/getimg?bh=BH001").Result;
            Assert.Equal("image/png", byBh.Content.Headers.ContentType.MediaType);
            // The file name matches the row's VersionID.
            Assert.Equal("1.png", byBh.Content.Headers.ContentDisposition.FileName);
            // These four bytes begin every PNG file.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, byBh.Content.ReadAsByteArrayAsync().Result[..4]);
            Assert.Equal("image/png", client.GetAsync("/SystemSet/getimg?mid=map-1").Result.Content.Headers.ContentType.MediaType);
            // A missing parameter and an unknown number both give 参数错误.
            Assert.Equal("参数错误", Get(client, "/SystemSet/getimg"));
            Assert.Equal("参数错误", Get(client, "/SystemSet/getimg?bh=none"));
        }
    }
}
