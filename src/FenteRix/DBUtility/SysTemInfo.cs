namespace DBUtility
{
    /// <summary>
    /// 系统信息，系统设置保存后重新生成
    /// </summary>
    public class SysTemInfo
    {
    }
}
