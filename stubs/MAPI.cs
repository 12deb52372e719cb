// Stand-in for the Extended MAPI helpers (OSM_MAPI and MAPI) that run inside Outlook; Extended MAPI
// can't be had here. They read and write the stand-in Outlook's MAPIOBJECT property bags.
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

public static class MAPI
{
    /// <summary>A multi-valued string property, null when absent.</summary>
    public static string[] GetMAPIProperties(object mapiObject, uint tag)
    {
        return Get(mapiObject, tag) as string[];
    }

    public static string GetMAPIPropertyString(object mapiObject, uint tag)
    {
        return Get(mapiObject, tag) as string;
    }

    private static object Get(object mapiObject, uint tag)
    {
        object value;
        Bag(mapiObject).TryGetValue(tag, out value);
        return value;
    }

    /// <summary>The property bag behind a MAPIOBJECT, which reaches the add-in as a COM object.</summary>
    internal static PropertyBag Bag(object mapiObject)
    {
        IntPtr unknown = Marshal.GetIUnknownForObject(mapiObject);
        try
        {
            return (PropertyBag)Marshal.GetObjectForIUnknown(unknown);
        }
        finally
        {
            Marshal.Release(unknown);
        }
    }
}

namespace OSM_MAPI
{
    public class MAPIWrapper
    {
        public const uint PR_SEND_RICH_INFO = 0x3A40000Bu;

        public void SetMessageNotUsingRtf(object message)
        {
            MAPI.Bag(message)[PR_SEND_RICH_INFO] = false;
        }
    }

    public class AdrBookUtil : IDisposable
    {
        /// <summary>A list's members as alternating names and addresses.</summary>
        public const uint PR_MEMBERS = 0x8054101Eu;

        public AdrBookUtil(object session)
        {
        }

        public string GetSmtpAddressesByDistributionList(object list)
        {
            return string.Join("\n", MAPI.GetMAPIProperties(list, PR_MEMBERS));
        }

        public void Dispose()
        {
        }
    }
}
