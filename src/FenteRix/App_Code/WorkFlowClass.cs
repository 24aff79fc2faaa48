/*
 * Exposes the secrecy-level filter setting, read again from the loaded system settings on every
 * access.
 */
using FenteRix;

namespace App_Code
{
    public static class WorkFlowClass
    {
        /// <summary>
        /// 密级过滤，"0"为不过滤
        /// </summary>
        public static string FilterSecrectLevel => SystemCodeInfo.getMainValue("Main", "密级过滤", "value");
    }
}
