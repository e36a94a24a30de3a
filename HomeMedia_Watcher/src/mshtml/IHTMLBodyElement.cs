/*
 * Declares a late-bound COM view of an HTML body element that exposes only its scroll property.
 */
namespace mshtml {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Calls go through IDispatch, so each member is found by its DispId rather than by its
    /// position in the interface.
    /// </summary>
    [ComImport]
    [Guid("3050F1D8-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface IHTMLBodyElement {
        
        string scroll {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(-2147413033)]
            get;
            // This matches the getter's DispId, so both accessors address the same COM property.
            [DispId(-2147413033)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In()]
            set;
        }
    }
}
