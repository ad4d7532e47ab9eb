/*
 * A web user control base class with SharePoint helpers that work on the root web of the request's
 * site. It finds a user's display name, reads the current user's admin flag, login and group ids,
 * finds a list by title, and produces the next sequential id for a list field. GetNewLid reads the
 * current maximum through GetListMaxLid, strips a prefix, adds one and pads the number to a
 * template with GetLidLastPart. Most helpers catch every exception and return a default instead.
 */
using System;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace SPCommon
{
    public class SPCheckList : System.Web.UI.UserControl
    {
        /// <summary>
        /// Returns "" for an empty account or when the lookup among the root web's users finds no
        /// one. Otherwise it returns the first match's display name.
        /// </summary>
        public string GetUserName(string account)
        {
            if (string.IsNullOrEmpty(account))
                return "";

            SPWeb site = null;

            if (site == null)
                site = SPControl.GetContextSite(this.Context).RootWeb;

            string[] arrAccount = new string[1];
            arrAccount[0] = account;

            SPUserCollection userCol = site.Users;
            SPUserCollection userCol2 = userCol.GetCollection(arrAccount);
            if (userCol2.Count > 0)
                return userCol2[0].Name;
            else
                return "";
        }

        /// <summary>
        /// Returns the admin flag and fills the ref parameters with the login name and with the
        /// IDs, not names, of the user's groups. On any exception the result is false, and the ref
        /// values keep whatever was assigned before the failure.
        /// </summary>
        public bool IsSiteAdmin(ref string sCurrentUserId, ref string[] arrRoleIds)
        {
            bool bRe = false;
            
            try
            {
                SPWeb site = null;

                if (site == null)
                    site = SPControl.GetContextSite(this.Context).RootWeb;
                bRe = site.CurrentUser.IsSiteAdmin;
                sCurrentUserId = site.CurrentUser.LoginName;

                SPGroupCollection spGroup = site.CurrentUser.Groups;
                arrRoleIds = new string[spGroup.Count];
                for (int i = 0; i < spGroup.Count; i++)
                {
                    SPGroup spGS = spGroup[i];
                    arrRoleIds[i] = spGS.ID.ToString();
                }
            }
            catch
            {
            }

            return bRe;
        }


        protected SPList GetListByName(string listName)
        {
            SPList list = null;

            try
            {
                SPWeb site = null;

                if (site == null)
                    site = SPControl.GetContextSite(this.Context).RootWeb;
                site.AllowUnsafeUpdates = true;
                foreach (SPList item in site.Lists)
                {
                    // Titles match ignoring case and the first match wins. Null is returned when
                    // none matches or the lookup throws.
                    if (item.Title.Equals(listName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        list = item;
                        break;
                    }
                }
            }
            catch
            {
            }

            return list;
        }


        /// <summary>
        /// Returns "0" when the list is missing or empty, or when the query fails.
        /// </summary>
        protected string GetListMaxLid(string listName, string sfiled)
        {
            string strLMax = "0";

            try
            {
                SPWeb site = null;

                if (site == null)
                    site = SPControl.GetContextSite(this.Context).RootWeb;
                site.AllowUnsafeUpdates = true;
                SPList s1 = site.Lists[listName];
                if (s1 != null)
                {
                    SPQuery query;
                    query = new SPQuery();
                    query.ViewFields = string.Format("<FieldRef Name='{0}'/><FieldRef Name='{1}'/>", "ID", sfiled);
                    StringBuilder strbQuery = new StringBuilder();

                    strbQuery.Append(@"<OrderBy>
                                <FieldRef Name='{0}' Ascending='False' />
                                </OrderBy>");

                    // {0} becomes the field name. Sorting descending makes item 0 the maximum in
                    // the field's own ordering, so text values compare as text.
                    query.Query = string.Format(strbQuery.ToString(), sfiled);

                    SPListItemCollection commandC1 = s1.GetItems(query);

                    if (commandC1 != null && commandC1.Count != 0)
                        strLMax = commandC1[0][sfiled].ToString();
                }
            }
            catch
            {
            }

            return strLMax;
        }


        /// <summary>
        /// Right-aligns sLastPart in a template of equal length. For example, template "000000001"
        /// and "42" give "0000000" + "42" = "000000042". A part as long as or longer than the
        /// template is returned as is, and an empty template gives "".
        /// </summary>
        protected string GetLidLastPart(string sLidModle, string sLastPart)
        {
            string sRe = "";
            int ModleLength = sLidModle.Length;

            if (ModleLength < 1)
                return sRe;

            try
            {
                if (sLastPart.Length > ModleLength)
                    return sLastPart;

                sRe = sLidModle.Substring(0, ModleLength - sLastPart.Length) + sLastPart;
            }
            catch
            {
            }

            return sRe;
        }


        protected string GetNewLid(string listName, string sfiled, string sLidModle, string sFirstPart)
        {
            // A missing template defaults to nine digits.
            if (sLidModle == null || sLidModle.Trim().Equals(""))
                sLidModle = "000000001";

            try
            {
                string strLMax = GetListMaxLid(listName, sfiled);
                long Lidno = 0;

                // Every occurrence of the prefix is removed before parsing, and text that still
                // fails to parse counts as 0. For example, prefix "F" and maximum "F000123" give
                // 123, then 124, and with the default template the result is "F000000124". An
                // empty list gives "0", then 1, so the result is "F000000001".
                long.TryParse((string.IsNullOrEmpty(sFirstPart) ? strLMax : strLMax.Replace(sFirstPart, "")).Trim(), out Lidno);
                Lidno++;

                sLidModle = sFirstPart + GetLidLastPart(sLidModle, Lidno.ToString());
            }
            catch
            {
                return "";
            }

            return sLidModle;
        }


        /// <summary>
        /// Same title lookup as GetListByName, but public.
        /// </summary>
        public SPList SearchListByName(string listName)
        {
            SPList list = null;

            try
            {
                SPWeb site = null;

                if (site == null)
                    site = SPControl.GetContextSite(this.Context).RootWeb;
                site.AllowUnsafeUpdates = true;
                foreach (SPList item in site.Lists)
                {
                    if (item.Title.Equals(listName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        list = item;
                        break;
                    }
                }
            }
            catch
            {

            }

            return list;
        }
    }
}
