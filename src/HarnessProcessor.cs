using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace QuadaTor
{
    /// <summary>
    /// Keeps the panes of unsent mails; when a mail is sent, processes the pane of that mail only.
    /// </summary>
    public class HarnessProcessor
    {
        private List<IEmailFormArea> areas = new List<IEmailFormArea>();

        public void Register(IEmailFormArea area)
        {
            areas.Add(area);
        }

        public void Unregister(IEmailFormArea area)
        {
            areas.Remove(area);
        }

        public void ProcessItemSend(object item)
        {
            foreach (IEmailFormArea area in areas)
            {
                object current = ((Outlook.Inspector)area.InspectorObj).CurrentItem;
                bool same = IsSameComObject(current, item);
                Marshal.ReleaseComObject(current);
                if (same)
                {
                    if (area.DoProcess)
                        area.StartProcessing();
                    return;
                }
            }
        }

        /// <summary>
        /// Two RCWs of one object are not reference-equal; their IUnknown pointers are.
        /// </summary>
        private static bool IsSameComObject(object a, object b)
        {
            IntPtr pa = Marshal.GetIUnknownForObject(a);
            IntPtr pb = Marshal.GetIUnknownForObject(b);
            Marshal.Release(pa);
            Marshal.Release(pb);
            return pa == pb;
        }
    }
}
