using Microsoft.SharePoint;
using SPCommon;

namespace Common
{
    public static class CommonMethods
    {
        /// <summary>
        /// 当前用户的登录名
        /// </summary>
        public static string IdentityName()
        {
            return SPContext.Current.Web.CurrentUser.LoginName;
        }

        /// <summary>
        /// SPCheckList.IsSiteAdmin, with the current user's group ids joined by ';'.
        /// </summary>
        public static bool IsSiteAdmin(ref string userId, ref string roles)
        {
            string[] arrRoleIds = null;
            bool bRe = new SPCheckList().IsSiteAdmin(ref userId, ref arrRoleIds);
            if (arrRoleIds != null)
                roles = string.Join(";", arrRoleIds);
            return bRe;
        }
    }
}
