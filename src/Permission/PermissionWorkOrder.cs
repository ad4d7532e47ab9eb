/*
 * Permission checker built from workflow, form and status ids, with no close code; its visibility
 * and write checks each look up the function's option through GetOptionValue.
 */
namespace SPCommon.Permission
{
    public class PermissionWorkOrder:PermissionBase
    {
        public PermissionWorkOrder(string wfId, string formId, string statusId)
            : base(wfId, formId, statusId)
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
