// STAND-IN for MSHTML's COM interface IHTMLDocument2 (a Windows COM library; no registry serves it).
// Only the one member the viewer calls. A document that does not implement it gives null on the cast.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        bool execCommand(string cmdID, bool showUI, object value);
    }
}
