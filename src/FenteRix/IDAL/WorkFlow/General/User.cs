/*
 * Carries a selected user's login name, display name and phone number; SWUserList.AppendUser fills
 * it.
 */
namespace IDAL.WorkFlow.General
{
    public class User
    {
        public string UserName { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
    }
}
