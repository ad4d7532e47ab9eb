using System.Data;

namespace Common.User
{
    /// <summary>
    /// The user menu-rights list named by the appSetting tbl_navigation_powers.
    /// </summary>
    public class SPCMDUser
    {
        private string listName = System.Configuration.ConfigurationSettings.AppSettings["tbl_navigation_powers"].ToString();

        public DataTable SearchByUserId(string userId)
        {
            return Common.UserInfo.UserInfo.SearchByText(listName, "user_id", userId);
        }
    }

    /// <summary>
    /// The role menu-rights list named by the appSetting tbl_navigation_role_powers.
    /// </summary>
    public class SPCMDRole
    {
        private string listName = System.Configuration.ConfigurationSettings.AppSettings["tbl_navigation_role_powers"].ToString();

        public DataTable SearchByRoleId(string roleId)
        {
            return Common.UserInfo.UserInfo.SearchByText(listName, "role_id", roleId);
        }
    }
}
