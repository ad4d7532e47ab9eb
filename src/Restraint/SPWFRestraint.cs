/*
 * Builds CAML SPQuery objects for three SharePoint lists: the status restriction list, the
 * relation link list and the form list. It also builds a DataTable schema that mirrors the
 * restriction list's fields. Each builder follows the same path. It sets ViewFields from the
 * field-name constants, picks a Where template according to which arguments are blank, and fills
 * the template with string.Format. Values pass through EscapeValue first and are followed by field
 * names. Placeholder numbers therefore index argument positions, not the order in which they
 * appear in the XML. No query is run here; every method returns a fresh SPQuery for the caller to
 * execute.
 */
using System;
using System.Web;
using CodeArt.SharePoint.CamlQuery;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using SPCommon;


using System.Text;
using System.Data;

namespace SPCommon.Restraint
{
    /// <summary>
    /// Declares only constants and methods, so instances of this class keep no state that would
    /// make the order of calls matter. Each builder allocates and returns a new SPQuery.
    /// </summary>
    public class SPWFRestraint : SPUpdateManager
    {
        /// <summary>
        /// 共通常数定义定义
        /// </summary>
        public const string strID = "ID";

        /// <summary>
        /// This name and the following ones through strremark, together with strID, are the eleven
        /// restriction-list fields. The status builders request them as ViewFields, and CreateTable
        /// creates its columns in the same order.
        /// </summary>
        public const string strcurrent_wf_id = "current_wf_id";

        public const string strcurrent_status_id = "current_status_id";

        public const string strrestrict_type = "restrict_type";

        public const string straffect_wf_id = "affect_wf_id";

        public const string strrelation_type = "relation_type";

        public const string straffect_status_id = "affect_status_id";

        public const string straffect_next_status_id = "affect_next_status_id";

        public const string strauto_change = "auto_change";

        public const string strnext_action = "next_action";

        public const string strremark = "remark";

        /// <summary>
        /// Fields of the link list. RetSPQueryForLink and RetSPQueryForLinkAllDestID request these
        /// five plus strID, and use source/dest wf and form ids as their filter fields.
        /// </summary>
        public const string strsource_wf_id = "source_wf_id";

        public const string strsource_form_id = "source_form_id";

        public const string strdest_wf_id = "dest_wf_id";

        public const string strdest_form_id = "dest_form_id";

        public const string strflag = "flag";

        /// <summary>
        /// Fields of the form list, requested with strID by RetSPQueryForForm. That method filters
        /// on strswf_id when no ID is given.
        /// </summary>
        public const string strsform_name = "form_name";

        public const string strswf_id = "wf_id";

        public const string strsform_en_name = "form_en_name";

        /// <summary>
        /// List names for the restriction, link and form lists. The builders here never open a
        /// list, so these names are only exposed alongside the queries.
        /// </summary>
        public const string listName = "tbl_wf_status_restrict";

        public const string listNamelink = "tbl_relation";

        public const string listNameForm = "tbl_wf";

        public const string strSort = "DESC";

        public const string strDpSort = "ASC";

        public const string strUpSort = "DESC";

        public const string strnextlistStatue = "status_id";

        /// <summary>
        /// Internal name of the field that both RetSPQueryForList overloads filter on, compared as
        /// Text.
        /// </summary>
        public const string strItemID = "lid";

        public const string strAll = "All";

        /// <summary>
        /// Relation-type marker. RetSPQueryForStatusCheckAt and RetSPQueryForLink compare the
        /// trimmed relation type against this exact string to choose which fields or which argument
        /// order to use.
        /// </summary>
        public const string strLinkToWord = "上";

        public const string strAutoFlg = "是";

        /// <summary>
        /// 查询条件值转义
        /// </summary>
        /// <param name="sValue">条件值</param>
        /// <returns></returns>
        private static string EscapeValue(string sValue)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with XML entities. A value such as
            // "a<b" therefore stays text inside the Value element instead of becoming markup in
            // the CAML string.
            return System.Security.SecurityElement.Escape(sValue);
        }

        /// <summary>
        /// 所有表单检索条件设定方法；
        /// </summary>
        /// <param name="sID">编号ID</param>
        /// <param name="sWfID">表单ID</param>
        /// <returns></returns>
        public SPQuery RetSPQueryForForm(string sID, string sWfID)
        {
            SPQuery oQuery = new SPQuery();
            StringBuilder sbViewFields = new StringBuilder();
            // The template holds field-name placeholders only; string.Format fills them from the
            // constants so the requested fields stay in one place.
            sbViewFields.Append("<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/>");
            oQuery.ViewFields = string.Format(sbViewFields.ToString(), strID, strsform_name, strswf_id, strsform_en_name);
            StringBuilder sbQuery = new StringBuilder();
            // A blank sID (after Trim) means "search by form id"; a non-blank sID ignores sWfID
            // and fetches one row by ID. A null sID throws here.
            if (sID.Trim().Equals(""))
            {

                // The line breaks and indentation inside the template are whitespace between XML
                // elements and do not change what the Where clause matches.
                sbQuery.Append(
                               "<Where>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{1}' />\r\n" +
                                "                                    <Value Type='Text'>{0}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                           </Where>");
                // Example: sWfID "12" gives <FieldRef Name='wf_id' /> with <Value
                // Type='Text'>12</Value>, since {0} is the escaped value and {1} the field name.
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sWfID), strswf_id);

            }
            else
            {
                // Type='Counter' matches the list's auto-numbered ID field rather than comparing
                // text.
                sbQuery.Append(
                               "<Where>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{1}' />\r\n" +
                                "                                    <Value Type='Counter'>{0}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                           </Where>");
                // sID is trimmed only for the blank test; the escaped value inserted here is the
                // untrimmed string.
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sID), strID);
            }
            return oQuery;
        }

        /// <summary>
        /// Queries the restriction list. With a blank sID it returns rows whose current_wf_id and
        /// current_status_id both equal the given values; otherwise it returns the single row whose
        /// ID equals sID and ignores the other two arguments.
        /// </summary>
        public SPQuery RetSPQueryForStatus(string sID, string sCurrentWfID, string sCurrentStatusID)
        {
            SPQuery oQuery = new SPQuery();
            StringBuilder sbViewFields = new StringBuilder();
            // Eleven placeholders, {0} to {10}, matched one-to-one by the eleven constants on the
            // next line. Adding a field means extending both the template and the argument list.
            sbViewFields.Append("<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/><FieldRef Name='{8}'/><FieldRef Name='{9}'/><FieldRef Name='{10}'/>");
            oQuery.ViewFields = string.Format(sbViewFields.ToString(), strID, strcurrent_wf_id, strcurrent_status_id, strrestrict_type, straffect_status_id, strrelation_type, straffect_wf_id, straffect_next_status_id, strauto_change, strnext_action, strremark);
            StringBuilder sbQuery = new StringBuilder();
            if (sID.Trim().Equals(""))
            {

                // CAML And takes exactly two child conditions, so two Eq elements fit directly
                // under one And.
                sbQuery.Append(
                               "<Where>\r\n" +
                                "                              <And>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{2}' />\r\n" +
                                "                                    <Value Type='Text'>{0}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{3}' />\r\n" +
                                "                                    <Value Type='Text'>{1}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                              </And>\r\n" +
                                "                           </Where>");
                // Argument positions: {0} is the escaped wf id, {1} the escaped status id, {2}
                // current_wf_id and {3} current_status_id. The template names the fields with
                // {2}/{3} and places the values with {0}/{1}.
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sCurrentWfID), EscapeValue(sCurrentStatusID), strcurrent_wf_id, strcurrent_status_id);

            }
            else
            {
                // Same ID shortcut as in the other builders: a non-blank sID bypasses every other
                // filter.
                sbQuery.Append(
                               "<Where>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{1}' />\r\n" +
                                "                                    <Value Type='Counter'>{0}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                           </Where>");
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sID), strID);
            }
            return oQuery;

        }

        /// <summary>
        /// 状态变更条件设定方法；
        /// </summary>
        /// <param name="sID">编号ID</param>
        /// <param name="sCurrentWfID">表单ID</param>
        /// <param name="sCurrentStatusID">当前状态ID</param>
        /// <param name="sCurrentWfNextStatusID">变更下一状态ID</param>
        /// <returns></returns>
        public SPQuery RetSPQueryForStatusCheck(string sID, string sCurrentWfID, string sCurrentStatusID, string sCurrentWfNextStatusID)
        {
            // Adds a third condition on affect_next_status_id to the pair used by
            // RetSPQueryForStatus. It matches rules for moving from a given current wf/status to a
            // specific next status.
            SPQuery oQuery = new SPQuery();
            StringBuilder sbViewFields = new StringBuilder();
            sbViewFields.Append("<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/><FieldRef Name='{8}'/><FieldRef Name='{9}'/><FieldRef Name='{10}'/>");
            oQuery.ViewFields = string.Format(sbViewFields.ToString(), strID, strcurrent_wf_id, strcurrent_status_id, strrestrict_type, straffect_status_id, strrelation_type, straffect_wf_id, straffect_next_status_id, strauto_change, strnext_action, strremark);
            StringBuilder sbQuery = new StringBuilder();
            // Only a blank sID uses the three-way filter; any non-blank sID falls through to the
            // single ID match.
            if (sID.Trim().Equals(""))
            {

                // Because And is binary, three conditions nest: the inner And joins wf and status,
                // and the outer And adds the next-status test.
                sbQuery.Append(
                               "<Where>\r\n" +
                                "                              <And>\r\n" +
                                "                                <And>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{2}' />\r\n" +
                                "                                    <Value Type='Text'>{0}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{3}' />\r\n" +
                                "                                    <Value Type='Text'>{1}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                              </And>\r\n" +
                                "                                <Eq>\r\n" +
                                "                                    <FieldRef Name='{5}' />\r\n" +
                                "                                    <Value Type='Text'>{4}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                              </And>\r\n" +
                                "                           </Where>");
                // Placeholders {4} and {5} carry the escaped next-status value and the
                // affect_next_status_id field name. Values and names alternate in the argument
                // list, so {4} and {5} are the pair to follow when reordering.
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sCurrentWfID), EscapeValue(sCurrentStatusID), strcurrent_wf_id, strcurrent_status_id, EscapeValue(sCurrentWfNextStatusID), straffect_next_status_id);

            }
            else
            {
                sbQuery.Append(
                               "<Where>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{1}' />\r\n" +
                                "                                    <Value Type='Counter'>{0}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                           </Where>");
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sID), strID);
            }
            return oQuery;

        }

        /// <summary>
        /// 状态变更条件设定方法；带relation_type
        /// </summary>
        /// <param name="sID">编号ID</param>
        /// <param name="sCurrentWfID">表单ID</param>
        /// <param name="sCurrentStatusID">当前状态ID</param>
        /// <param name="sCurrentWfNextStatusID">变更下一状态ID</param>
        /// <returns></returns>
        public SPQuery RetSPQueryForStatusCheckAt(string sID, string srelation_type, string sCurrentWfID, string sCurrentStatusID, string sCurrentWfNextStatusID)
        {
            // Chooses among three restriction-list filters when sID is blank. If the relation type
            // is not strLinkToWord, it filters by current wf and status. If it is strLinkToWord,
            // it filters by the affect_* fields plus relation_type, with or without
            // affect_status_id depending on whether sCurrentStatusID is blank.
            SPQuery oQuery = new SPQuery();
            StringBuilder sbViewFields = new StringBuilder();
            sbViewFields.Append("<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/><FieldRef Name='{8}'/><FieldRef Name='{9}'/><FieldRef Name='{10}'/>");
            oQuery.ViewFields = string.Format(sbViewFields.ToString(), strID, strcurrent_wf_id, strcurrent_status_id, strrestrict_type, straffect_status_id, strrelation_type, straffect_wf_id, straffect_next_status_id, strauto_change, strnext_action, strremark);
            StringBuilder sbQuery = new StringBuilder();
            if (sID.Trim().Equals(""))
            {
                // In this branch srelation_type and sCurrentWfNextStatusID are not used at all;
                // the filter is the same as RetSPQueryForStatus with a blank sID. A null
                // srelation_type throws on Trim.
                if (!srelation_type.Trim().Equals(strLinkToWord))
                {
                    sbQuery.Append(
                                   "<Where>\r\n" +
                                    "                                  <And>\r\n" +
                                    "                                     <Eq>\r\n" +
                                    "                                        <FieldRef Name='{2}' />\r\n" +
                                    "                                        <Value Type='Text'>{0}</Value>\r\n" +
                                    "                                     </Eq>\r\n" +
                                    "                                     <Eq>\r\n" +
                                    "                                        <FieldRef Name='{3}' />\r\n" +
                                    "                                        <Value Type='Text'>{1}</Value>\r\n" +
                                    "                                     </Eq>\r\n" +
                                    "                                  </And>\r\n" +
                                    "                               </Where>");
                    oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sCurrentWfID), EscapeValue(sCurrentStatusID), strcurrent_wf_id, strcurrent_status_id);
                }
                else
                {
                    // From here the filter switches from current_* fields to affect_* fields. The
                    // caller's wf id is matched against affect_wf_id, not current_wf_id.
                    if (sCurrentStatusID.Trim().Equals(""))
                    {
                        // Three conditions: affect_wf_id, affect_next_status_id and relation_type,
                        // joined by one nested And pair.
                        sbQuery.Append(
                                       "<Where>\r\n" +
                                        "                                  <And>\r\n" +
                                        "                                    <And>\r\n" +
                                        "                                     <Eq>\r\n" +
                                        "                                        <FieldRef Name='{2}' />\r\n" +
                                        "                                        <Value Type='Text'>{0}</Value>\r\n" +
                                        "                                     </Eq>\r\n" +
                                        "                                     <Eq>\r\n" +
                                        "                                        <FieldRef Name='{3}' />\r\n" +
                                        "                                        <Value Type='Text'>{1}</Value>\r\n" +
                                        "                                     </Eq>\r\n" +
                                        "                                  </And>\r\n" +
                                        "                                   <Eq>\r\n" +
                                        "                                        <FieldRef Name='{5}' />\r\n" +
                                        "                                        <Value Type='Text'>{4}</Value>\r\n" +
                                        "                                     </Eq>\r\n" +
                                        "                                  </And>\r\n" +
                                        "                               </Where>");
                        // Here {1} carries the next-status value (not the current status) and
                        // pairs with {3}, affect_next_status_id. The relation type is inserted
                        // escaped but untrimmed, although the branch test above compared it
                        // trimmed.
                        oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sCurrentWfID), EscapeValue(sCurrentWfNextStatusID), straffect_wf_id, straffect_next_status_id, EscapeValue(srelation_type), strrelation_type);
                    }
                    else
                    {
                        // Four conditions need three And levels. Each added Eq wraps the previous
                        // And in a new outer And.
                        sbQuery.Append(
                                       "<Where>\r\n" +
                                        "                                  <And>\r\n" +
                                        "                                    <And>\r\n" +
                                        "                                      <And>\r\n" +
                                        "                                     <Eq>\r\n" +
                                        "                                        <FieldRef Name='{2}' />\r\n" +
                                        "                                        <Value Type='Text'>{0}</Value>\r\n" +
                                        "                                     </Eq>\r\n" +
                                        "                                     <Eq>\r\n" +
                                        "                                        <FieldRef Name='{3}' />\r\n" +
                                        "                                        <Value Type='Text'>{1}</Value>\r\n" +
                                        "                                     </Eq>\r\n" +
                                        "                                  </And>\r\n" +
                                        "                                    <Eq>\r\n" +
                                        "                                        <FieldRef Name='{5}' />\r\n" +
                                        "                                        <Value Type='Text'>{4}</Value>\r\n" +
                                        "                                     </Eq>\r\n" +
                                        "                                  </And>\r\n" +
                                       "                                   <Eq>\r\n" +
                                        "                                        <FieldRef Name='{7}' />\r\n" +
                                        "                                        <Value Type='Text'>{6}</Value>\r\n" +
                                        "                                     </Eq>\r\n" +
                                        "                                  </And>\r\n" +
                                        "                               </Where>");
                        // Mapping: {0}/{2} give affect_wf_id = wf id, {1}/{3} give
                        // affect_status_id = current status, {4}/{5} give affect_next_status_id =
                        // next status, and {6}/{7} give relation_type = srelation_type.
                        oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sCurrentWfID), EscapeValue(sCurrentStatusID), straffect_wf_id, straffect_status_id, EscapeValue(sCurrentWfNextStatusID), straffect_next_status_id, EscapeValue(srelation_type), strrelation_type);
                    }
                }

            }
            else
            {
                // The ID branch ignores the relation type entirely, so the strLinkToWord logic
                // applies only to searches without an ID.
                sbQuery.Append(
                               "<Where>\r\n" +
                                "                                 <Eq>\r\n" +
                                "                                    <FieldRef Name='{1}' />\r\n" +
                                "                                    <Value Type='Counter'>{0}</Value>\r\n" +
                                "                                 </Eq>\r\n" +
                                "                           </Where>");
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sID), strID);
            }
            return oQuery;

        }

        /// <summary>
        /// 自动变更状态条件设定
        /// </summary>
        /// <param name="sNextStatusID"></param>
        /// <param name="sCurrentWfID"></param>
        /// <param name="sCurrentStatusID"></param>
        /// <returns></returns>
        public SPQuery RetSPQueryForStatusCheck(string sNextStatusID, string sCurrentWfID, string sCurrentStatusID)
        {
            // Three-argument overload, distinguished from the four-argument
            // RetSPQueryForStatusCheck only by count. Its first parameter is the next status, not
            // an ID, and it has no ID shortcut. The filter equals the four-argument version's
            // blank-sID filter.
            SPQuery oQuery = new SPQuery();
            StringBuilder sbViewFields = new StringBuilder();
            sbViewFields.Append("<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/><FieldRef Name='{8}'/><FieldRef Name='{9}'/><FieldRef Name='{10}'/>");
            oQuery.ViewFields = string.Format(sbViewFields.ToString(), strID, strcurrent_wf_id, strcurrent_status_id, strrestrict_type, straffect_status_id, strrelation_type, straffect_wf_id, straffect_next_status_id, strauto_change, strnext_action, strremark);
            StringBuilder sbQuery = new StringBuilder();
            // Same nested And shape as the three-condition restriction filter: the inner pair on
            // wf and status, the outer test on next status.
            sbQuery.Append(
            "<Where>\r\n" +
            "                              <And>\r\n" +
            "                              <And>\r\n" +
            "                                 <Eq>\r\n" +
            "                                    <FieldRef Name='{2}' />\r\n" +
            "                                    <Value Type='Text'>{0}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                                 <Eq>\r\n" +
            "                                    <FieldRef Name='{3}' />\r\n" +
            "                                    <Value Type='Text'>{1}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                              </And>\r\n" +
            "                                <Eq>\r\n" +
            "                                    <FieldRef Name='{5}' />\r\n" +
            "                                    <Value Type='Text'>{4}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                              </And>\r\n" +
            "                           </Where>");
            // sNextStatusID fills {4} and is compared with affect_next_status_id.
            oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sCurrentWfID), EscapeValue(sCurrentStatusID), strcurrent_wf_id, strcurrent_status_id, EscapeValue(sNextStatusID), straffect_next_status_id);

            return oQuery;
        }


        /// <summary>
        /// 维护画面Link表检索条件设定方法
        /// </summary>
        /// <param name="sSourceWfID">起始ID</param>
        /// <param name="sOrderID">Form ID</param>
        /// <param name="sDestWfID">目标ID</param>
        /// <param name="sRelationType">关系类型</param>
        /// <returns></returns>
        public SPQuery RetSPQueryForLink(string sSourceWfID, string sOrderID, string sDestWfID, string sRelationType)
        {
            // Queries the link list for one link. The template text is fixed, and the direction of
            // the match is decided entirely by which values and field names are passed to
            // string.Format below.
            SPQuery oQuery = new SPQuery();
            StringBuilder sbViewFields = new StringBuilder();
            sbViewFields.Append("<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/>");
            // Six requested fields: the ID plus the link fields listed in the constants.
            oQuery.ViewFields = string.Format(sbViewFields.ToString(), strID, strsource_wf_id, strsource_form_id, strdest_wf_id, strdest_form_id, strflag);
            StringBuilder sbQuery = new StringBuilder();
            // Shape: (field{3} = {0} And field{4} = {1}) And field{5} = {2}. The field names are
            // not fixed in the template.
            sbQuery.Append(
            "<Where>\r\n" +
            "                              <And>\r\n" +
            "                                <And>\r\n" +
            "                                 <Eq>\r\n" +
            "                                    <FieldRef Name='{3}' />\r\n" +
            "                                    <Value Type='Text'>{0}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                                 <Eq>\r\n" +
            "                                    <FieldRef Name='{4}' />\r\n" +
            "                                    <Value Type='Text'>{1}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                                </And>\r\n" +
            "                                 <Eq>\r\n" +
            "                                    <FieldRef Name='{5}' />\r\n" +
            "                                    <Value Type='Text'>{2}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                              </And>\r\n" +
            "                           </Where>");
            // Example with source "3", dest "7" and order "A1". When the relation type equals
            // strLinkToWord, the filter is source_wf_id=3, dest_form_id=A1 and dest_wf_id=7.
            if (sRelationType.Trim().Equals(strLinkToWord))
            {
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sSourceWfID), EscapeValue(sOrderID), EscapeValue(sDestWfID), strsource_wf_id, strdest_form_id, strdest_wf_id);
            }
            else
            {
                // Otherwise the wf ids swap roles and the form id moves to the source side:
                // source_wf_id=7, source_form_id=A1 and dest_wf_id=3.
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sDestWfID), EscapeValue(sOrderID), EscapeValue(sSourceWfID), strsource_wf_id, strsource_form_id, strdest_wf_id);
            }
            return oQuery;

        }

        /// <summary>
        /// 维护画面Link表检索条件设定方法
        /// </summary>
        /// <param name="sSourceWfID">起始ID</param>
        /// <param name="sSourceFromID">起始Form ID</param>
        /// <returns></returns>
        public SPQuery RetSPQueryForLinkAllDestID(string sSourceWfID, string sSourceFromID)
        {
            // Returns every link row that starts from the given source wf and source form, so each
            // matching row names one destination. There is no ID or blank-value branch; blank
            // arguments are matched literally.
            SPQuery oQuery = new SPQuery();
            StringBuilder sbViewFields = new StringBuilder();
            sbViewFields.Append("<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/>");
            oQuery.ViewFields = string.Format(sbViewFields.ToString(), strID, strsource_wf_id, strsource_form_id, strdest_wf_id, strdest_form_id, strflag);
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append(
            "<Where>\r\n" +
            "                              <And>\r\n" +
            "                                 <Eq>\r\n" +
            "                                    <FieldRef Name='{2}' />\r\n" +
            "                                    <Value Type='Text'>{0}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                                 <Eq>\r\n" +
            "                                    <FieldRef Name='{3}' />\r\n" +
            "                                    <Value Type='Text'>{1}</Value>\r\n" +
            "                                 </Eq>\r\n" +
            "                                </And>\r\n" +
            "                           </Where>");
            // {0}/{2} give source_wf_id and {1}/{3} give source_form_id.
            oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sSourceWfID), EscapeValue(sSourceFromID), strsource_wf_id, strsource_form_id);

            return oQuery;

        }

        /// <summary>
        /// Filters on lid and, when saffect_status_id is not blank, also on affect_status_id. No
        /// ViewFields are set, so this builder does not narrow the returned fields.
        /// </summary>
        public SPQuery RetSPQueryForList(string sItemID, string saffect_status_id)
        {
            SPQuery oQuery = new SPQuery();
            StringBuilder sbQuery = new StringBuilder();
            // A null saffect_status_id throws on Trim; a blank or whitespace-only value drops the
            // status condition.
            if (!saffect_status_id.Trim().Equals(""))
            {
                sbQuery.Append(
                            "<Where>\r\n" +
                            "                              <And>\r\n" +
                            "                                 <Eq>\r\n" +
                            "                                    <FieldRef Name='{2}' />\r\n" +
                            "                                    <Value Type='Text'>{0}</Value>\r\n" +
                            "                                 </Eq>\r\n" +
                            "                                 <Eq>\r\n" +
                            "                                    <FieldRef Name='{3}' />\r\n" +
                            "                                    <Value Type='Text'>{1}</Value>\r\n" +
                            "                                 </Eq>\r\n" +
                            "                              </And>\r\n" +
                            "                           </Where>");
                // Both values are compared as Text, including lid.
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sItemID), EscapeValue(saffect_status_id), strItemID, straffect_status_id);
            }
            else
            {
                // Single-condition fallback, the same filter that the one-argument overload below
                // builds.
                sbQuery.Append(
                               "<Where>\r\n" +
                               "                                 <Eq>\r\n" +
                               "                                    <FieldRef Name='{1}' />\r\n" +
                               "                                    <Value Type='Text'>{0}</Value>\r\n" +
                               "                                 </Eq>\r\n" +
                               "                           </Where>");
                oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sItemID), strItemID);
            }
            return oQuery;
        }

        /// <summary>
        /// Matches every item whose lid equals sItemID, with no status condition and no ViewFields
        /// restriction.
        /// </summary>
        public SPQuery RetSPQueryForList(string sItemID)
        {
            SPQuery oQuery = new SPQuery();
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append(
                           "<Where>\r\n" +
                           "                                 <Eq>\r\n" +
                           "                                    <FieldRef Name='{1}' />\r\n" +
                           "                                    <Value Type='Text'>{0}</Value>\r\n" +
                           "                                 </Eq>\r\n" +
                           "                           </Where>");
            oQuery.Query = string.Format(sbQuery.ToString(), EscapeValue(sItemID), strItemID);

            return oQuery;
        }




        /// <summary>
        /// 设置数据表表头
        /// </summary>
        /// <param name="dt">数据表</param>
        public void CreateTable(DataTable dt)
        {
            // Rows go first, then columns, so the same DataTable instance can be passed in again
            // and comes back empty with the restriction-list schema.
            dt.Rows.Clear();
            dt.Columns.Clear();           
            // ID is typed int, matching the Counter comparison used for this field in the query
            // builders.
            dt.Columns.Add(strID, typeof(int));
            dt.Columns.Add(strcurrent_wf_id, typeof(string));
            dt.Columns.Add(strcurrent_status_id, typeof(string));
            dt.Columns.Add(strrestrict_type, typeof(string));
            // restrict_type and affect_status_id stay strings, matching the Text comparisons in
            // the filters.
            dt.Columns.Add(straffect_status_id, typeof(string));
            // relation_type holds text such as strLinkToWord. affect_wf_id and
            // affect_next_status_id are typed int here, so copied values must parse as integers.
            // The CAML filters above compare these same fields as text.
            dt.Columns.Add(strrelation_type, typeof(string));
            dt.Columns.Add(straffect_wf_id, typeof(int));
            dt.Columns.Add(straffect_next_status_id, typeof(int));
            // The remaining three columns are plain strings, and the whole column order equals the
            // ViewFields order of the restriction-list queries.
            dt.Columns.Add(strauto_change, typeof(string));
            dt.Columns.Add(strnext_action, typeof(string));
            dt.Columns.Add(strremark, typeof(string));

        }

    }
}
