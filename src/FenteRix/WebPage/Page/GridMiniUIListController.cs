/*
 * Base for MiniUI grid controllers. A derived action fills ds and maps grid field names to data
 * columns in dictionary, then calls write to get the grid JSON. The class also decodes form
 * fields, appends SysLog rows, and returns text, files and PNG images.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Web;
using DBUtility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using SkiaSharp;

namespace WebPage.Page
{
    /// <summary>
    /// MiniUI表格页面的控制器基类
    /// </summary>
    public class GridMiniUIListController : AjaxController
    {
        /// <summary>
        /// 表格数据
        /// </summary>
        protected DataSet ds;
        /// <summary>
        /// 表格字段 → 数据列
        /// </summary>
        protected Dictionary<string, string> dictionary = new Dictionary<string, string>();

        protected string FF(string name)
        {
            // Decoding turns "%xx" sequences back into characters and "+" into a space.
            return HttpUtility.UrlDecode(F(name));
        }

        protected void InsertLog(string user, string ip, string type, string content, string remark)
        {
            string[] columns = { "用户", "IP", "类型", "内容", "备注", "时间" };
            string[] values = { user, ip, type, content, remark, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") };
            // The time includes milliseconds. InsertSysEvent.IsUserPWDSameToOld later reads the 备注
            // of rows whose type and content are '修改密码'.
            SQLCommon.AddDataInfo(columns, values, "SysLog", "ID", "");
        }

        /// <summary>
        /// 表格数据：{"total":n,"data":[{字段:值,…}]}
        /// </summary>
        protected string write(bool success, string text)
        {
            // A null or empty ds yields {"total":0,"data":[]}.
            DataTable table = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            // Every dictionary value must name a column of the table, or the row indexer throws.
            // E.g. the mapping {"name":"姓名"} and a row with 姓名="A" give {"name":"A"}.
            var data = table.Rows.Cast<DataRow>().Select(row => dictionary.ToDictionary(d => d.Key, d => row[d.Value].ToString()));
            // The success and text arguments do not appear in the output.
            return JsonSerializer.Serialize(new { total = table.Rows.Count, data }, SQLCommon.JsonOptions);
        }

        protected IActionResult ReturnFile(string text)
        {
            return Content(text);
        }

        protected IActionResult ReturnFile(byte[] data, string contentType, string fileName)
        {
            // Only an empty contentType triggers a lookup by file extension, e.g. "a.pdf" gives
            // application/pdf. Unknown extensions fall back to a generic binary type.
            if (contentType == "" && !new FileExtensionContentTypeProvider().TryGetContentType(fileName, out contentType))
                contentType = "application/octet-stream";
            return File(data, contentType, fileName);
        }

        protected byte[] GetByteImage(SKBitmap image)
        {
            return image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }
    }
}
