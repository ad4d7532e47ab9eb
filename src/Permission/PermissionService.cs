/*
 * Permission checker built from workflow, form, status and close-code ids; its visibility and
 * write checks both look up the function's option through the base class's GetOptionValue.
 */
namespace SPCommon.Permission
{
    public class PermissionService : PermissionBase
    {
        public PermissionService(string wfId, string formId, string statusId, string closeCode)
            : base(wfId, formId, statusId, closeCode)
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
