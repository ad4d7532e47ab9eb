/*
 * Gives four function types the same GetText call, which reads the string attached to the function
 * under functionAttribute.Text through GetAttachedData.
 */
using Common.Attributes;

namespace SPCommon.Permission
{
    public static class FunctionExtensions
    {
        /// <summary>
        /// Returns whatever GetAttachedData yields for the Text key; the four overloads differ only
        /// in receiver type.
        /// </summary>
        public static string GetText(this FunctionService function)
        {
            return function.GetAttachedData<string>(functionAttribute.Text);
        }

        public static string GetText(this FunctionTask function)
        {
            return function.GetAttachedData<string>(functionAttribute.Text);
        }

        public static string GetText(this FunctionWorkOrder function)
        {
            return function.GetAttachedData<string>(functionAttribute.Text);
        }

        public static string GetText(this FunctionKB function)
        {
            return function.GetAttachedData<string>(functionAttribute.Text);
        }
    }
}
