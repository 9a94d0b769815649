// Stands in for DirectShowLib: the declarations of the DirectShow filter mapper, property bag, GUIDs and
// merit the app's system information lists video decoders with, taken from the Windows SDK
// (strmif.h, ocidl.h, uuids.h). They reach Windows' own COM objects; elsewhere creating the mapper fails.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public enum Merit
    {
        DoNotUse = 0x200000
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid Mpeg2Video = new Guid("E06D8026-DB46-11CF-B4D1-00805F6CBBEA");
    }

    /// <summary>A CLSID passed by reference (REGPINMEDIUM and pin-category arguments may be null).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsGuid
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public class RegPinMedium
    {
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    [ComImport, Guid("CDA42200-BD88-11D0-BD4E-00A0C911CE86")]
    public class FilterMapper2
    {
    }

    [ComImport, Guid("B79BB0B0-33C1-11D1-ABE1-00A0C905F375"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterMapper2
    {
        // CreateCategory, UnregisterFilter, RegisterFilter
        void _VtblGap1_3();

        [PreserveSig]
        int EnumMatchingFilters(
            out IEnumMoniker ppEnum,
            int dwFlags,
            [MarshalAs(UnmanagedType.Bool)] bool bExactMatch,
            Merit dwMerit,
            [MarshalAs(UnmanagedType.Bool)] bool bInputNeeded,
            int cInputTypes,
            [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pInputTypes,
            [In] RegPinMedium pMedIn,
            [In] DsGuid pPinCategoryIn,
            [MarshalAs(UnmanagedType.Bool)] bool bRender,
            [MarshalAs(UnmanagedType.Bool)] bool bOutputNeeded,
            int cOutputTypes,
            [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pOutputTypes,
            [In] RegPinMedium pMedOut,
            [In] DsGuid pPinCategoryOut);
    }

    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyBag
    {
        [PreserveSig]
        int Read(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName,
            [MarshalAs(UnmanagedType.Struct)] out object pVar,
            [In, MarshalAs(UnmanagedType.Interface)] object pErrorLog);
    }
}
