/*
 * Writes an error record as one line of JSON to standard error, with the time, the user, the
 * request path and the text.
 */
using System;
using System.Text.Json;
using DBUtility;
using Microsoft.AspNetCore.Http;
using UserMngInfo;

namespace WebPage
{
    public static class WebParam
    {
        /// <summary>
        /// 异常日志，一行JSON写入标准错误输出
        /// </summary>
        public static void AddJson(string text, UserMng um, HttpRequest request, HttpResponse response)
        {
            // A null um gives "user":null; the response argument is not used.
            Console.Error.WriteLine(JsonSerializer.Serialize(new { time = DateTime.Now, user = um?.UserName, path = request.Path.ToString(), text }, SQLCommon.JsonOptions));
        }
    }
}
