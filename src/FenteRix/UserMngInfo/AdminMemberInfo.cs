/*
 * Names the three fixed administrator accounts and tests whether a login is one of them.
 */
namespace UserMngInfo
{
    /// <summary>
    /// 三员：系统管理员、安全保密管理员、安全审计员
    /// </summary>
    public class AdminMemberInfo
    {
        public static readonly AdminMemberInfo Admin = new AdminMemberInfo("admin");
        public static readonly AdminMemberInfo Security = new AdminMemberInfo("secadmin");
        public static readonly AdminMemberInfo Auditor = new AdminMemberInfo("audadmin");

        public string Mname { get; }

        /// <summary>
        /// The constructor is private, so only the three static instances exist.
        /// </summary>
        private AdminMemberInfo(string mname)
        {
            Mname = mname;
        }

        public static bool isACMember(string name)
        {
            // Exact, case-sensitive match, e.g. "Admin" gives false.
            return name == Admin.Mname || name == Security.Mname || name == Auditor.Mname;
        }
    }
}
