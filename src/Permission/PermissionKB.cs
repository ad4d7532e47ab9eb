/*
 * A concrete permission check that answers both visibility and writability straight from
 * PermissionBase.GetOptionValue and adds no rules of its own. The constructors pass their
 * arguments through, and the close code defaults to "0" when omitted.
 */
namespace SPCommon.Permission
{
    /// <summary>
    /// 類別: 知識本[權限管理]
    /// </summary>
    public class PermissionKB : PermissionBase
    {
        public PermissionKB(string wfId, string formId, string statusId)
            : base(wfId, formId, statusId)
        {
        }

        public PermissionKB(string wfId, string formId, string statusId, string close_code)
            : base(wfId, formId, statusId, close_code)
        {
        }

        public override bool Visiblable(string function)
        {
            return GetOptionValue(function, PermissionOption.Visiblable);
        }

        public override bool Writeable(string function)
        {
            return GetOptionValue(function, PermissionOption.Writeable);
        }
    }
}
