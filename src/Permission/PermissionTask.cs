/*
 * Permission checker built from workflow and form ids only; it grants visibility and write access
 * to every function unconditionally.
 */
namespace SPCommon.Permission
{
    public class PermissionTask : PermissionBase
    {
        public PermissionTask(string wfId, string formId)
            : base(wfId, formId)
        {

        }
        public override bool Visiblable(string function)
        {
            return true;
        }

        public override bool Writeable(string function)
        {
            return true;
        }
    }
}
