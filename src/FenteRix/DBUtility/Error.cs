/*
 * Constructing an Error writes its message and source as one line to standard error; the object
 * keeps nothing.
 */
using System;

namespace DBUtility
{
    /// <summary>
    /// 错误记录，写入标准错误输出
    /// </summary>
    public class Error
    {
        public Error(string message, string source)
        {
            Console.Error.WriteLine("错误：" + message + " 来源：" + source);
        }
    }
}
