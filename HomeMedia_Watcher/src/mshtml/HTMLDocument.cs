namespace mshtml {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Local COM type equivalence with the MSHTML document, as the WebBrowser control's Document
    /// hands it out; the GUID (that of DispHTMLDocument) must match, or the cast of the document
    /// gives null.
    /// </summary>
    [ComImport]
    [Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface HTMLDocument {
        
        object body {
            // The body element comes back as a COM object; the caller casts it to its interface.
            [DispId(1004)]
            get;
        }
    }
}
