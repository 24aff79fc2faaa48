/*
 * A controller base that adds two fixed failure replies and an HttpUtility-based Server.UrlDecode
 * that derived controllers can call.
 */
using System.Web;

namespace WebPage.Page
{
    public class AjaxController : PageController
    {
        protected string msge => msg(false, "操作失败");
        protected string msgno => msg(false, "没有记录");

        protected static class Server
        {
            public static string UrlDecode(string s)
            {
                // HttpUtility.UrlDecode also turns "+" into a space.
                return HttpUtility.UrlDecode(s);
            }
        }
    }
}
