// STAND-IN for MSHTML's COM interface IHTMLDocument2 (a Windows COM library; no registry serves it).
// Declared as that COM interface (ComImport, the IID of IHTMLDocument2, IDispatch), so on Windows the browser's
// document casts to it and execCommand, the one member the viewer calls, is called by name through IDispatch.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        bool execCommand(string cmdID, bool showUI, object value);
    }
}
