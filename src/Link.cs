/*
 * Pairs a URL with its display text; the constructor stores both values as given.
 */
namespace SPCommon
{
    /// <summary>
    /// Represents a link
    /// </summary>
    public class Link
    {
        public string url;
        public string text;
        public Link(string _url, string _text)
        {
            url = _url;
            text = _text;
        }
    }
}
