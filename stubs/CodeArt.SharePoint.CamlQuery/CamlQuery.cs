// Stand-in for CodeArt.SharePoint.CamlQuery, which no registry serves: builds the CAML <Where>
// text of field equalities joined by And (&, &&) and Or (|), in the form the SharePoint stand-in reads.
using System.Security;

namespace CodeArt.SharePoint.CamlQuery
{
    public class QueryField
    {
        readonly string name;

        public QueryField(string name) { this.name = name; }

        public CamlExpression Equal(string value)
        {
            return new CamlExpression("<Eq><FieldRef Name='" + SecurityElement.Escape(name) + "' /><Value Type='Text'>" + SecurityElement.Escape(value) + "</Value></Eq>");
        }
    }

    public class CamlExpression
    {
        readonly string xml;

        internal CamlExpression(string xml) { this.xml = xml; }

        public static CamlExpression operator &(CamlExpression left, CamlExpression right)
        {
            return new CamlExpression("<And>" + left.xml + right.xml + "</And>");
        }

        public static CamlExpression operator |(CamlExpression left, CamlExpression right)
        {
            return new CamlExpression("<Or>" + left.xml + right.xml + "</Or>");
        }

        // Neither side decides the result alone, so && and || always combine both expressions.
        public static bool operator true(CamlExpression expression) { return false; }

        public static bool operator false(CamlExpression expression) { return false; }

        public override string ToString() { return "<Where>" + xml + "</Where>"; }
    }
}
