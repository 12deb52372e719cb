/*
 * Holds a process-wide availability flag with a change event, plus a recipient collector that
 * snapshots an Outlook message's recipients and can rewrite them with or without a configured
 * server domain suffix. The CollectRecipients constructor resolves each recipient to an address:
 * distribution lists are expanded through the address book, Exchange entries are read from MAPI
 * properties, and others use the plain address. It strips the suffix where present, records which
 * kinds of address it saw and builds a URL-encoded address list. RebuildAddresses then replaces
 * all recipients from that snapshot, adding or leaving off the suffix, and flips the detection
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Reflection;

namespace QuadaTor
{
    /// <summary>
    /// A single shared instance; IsAvailable is fixed at true and IsUndefined at false, so raised
    /// events always report availability.
    /// </summary>
    class AvailabilityManager
    {
        internal static readonly AvailabilityManager Instance = new AvailabilityManager();

        private EventHandler<AvailabilityChangedEventArgs> handler;

        private AvailabilityManager() 
        {           
        }

        public bool IsUndefined 
        { 
            get { 
                return false; 
            }
        }
        public bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Calls the subscribed handlers synchronously on the caller's thread; does nothing when
        /// there are no subscribers.
        /// </summary>
        public void RaiseAvailabilityChanged()
        {
            if (handler != null)
            {
                handler(this, new AvailabilityChangedEventArgs(IsAvailable));
            }
        }

        /// <summary>
        /// Add and remove lock the instance (MethodImplOptions.Synchronized), so concurrent
        /// subscribe and unsubscribe calls do not lose handlers.
        /// </summary>
        public event EventHandler<AvailabilityChangedEventArgs> AvailablilityChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                handler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                handler -= value;
            }
        }
    }

    public class AvailabilityChangedEventArgs : EventArgs
    {
        private bool isAvailable;

        internal AvailabilityChangedEventArgs(bool IsAvailable)
        {
            this.isAvailable = IsAvailable;
        }

        public bool IsAvailable { get { return isAvailable; } }
    }

    class CollectRecipients
    {
        private Microsoft.Office.Interop.Outlook.MailItem currentItem;
        private string string_to;
        /// <summary>
        /// Set when a collected address ended with EmailServerDomain and was stripped;
        /// RebuildAddresses(false) needs it to proceed.
        /// </summary>
        private bool bOfflineAddressDetected;
        /// <summary>
        /// Set when a collected address lacked the suffix; this flag or bAddressListDetected lets
        /// RebuildAddresses(true) proceed.
        /// </summary>
        private bool bOnlineAddressDetected;
        /// <summary>
        /// Set by the constructor and cleared only by RebuildAddresses, so a fresh instance always
        /// lets RebuildAddresses(true) proceed.
        /// </summary>
        private bool bAddressListDetected;
        private System.Collections.Generic.List<RecipientInfo> recInfo;
        /// <summary>
        /// Built lazily by AppendAddressToNotification; null means no address has been added yet.
        /// </summary>
        private StringBuilder str_to; 

        private string GetMessageID()
        {
            return "";
        }

        private void AppendAddressToNotification(string address)
        {
            if (str_to == null)
            {
                str_to=new StringBuilder(UrlEncode(address));
                return;
            }
            str_to.Append(Properties.Settings.Default.PostData_SmtpAddressSeparator);
            str_to.Append(UrlEncode(address));
        }

        public CollectRecipients(Microsoft.Office.Interop.Outlook.MailItem item)
        {
            this.bAddressListDetected = true;
            recInfo = new List<RecipientInfo>();
            this.currentItem = item;
            Microsoft.Office.Interop.Outlook.Recipients recipients = item.Recipients;
            using (new ComObjectReleaser(recipients))
            {
                Microsoft.Office.Interop.Outlook.Recipient r;
                Microsoft.Office.Interop.Outlook.AddressEntry ae;
                // Outlook collections are 1-based, so the loop runs from 1 to Count.
                for (int i = 1; i <= recipients.Count; i++)
                {
                    r = recipients.Item(i);
                    // Each recipient and address entry is released at the end of its block, even
                    // when reading it throws.
                    using (new ComObjectReleaser(r))
                    {
                        ae = r.AddressEntry;
                        using (new ComObjectReleaser(ae))
                        {
                            string addr = null;
                            if (ae.Type == "MAPIPDL")
                            {
                                // MAPI Distribution list
                                Microsoft.Office.Interop.Outlook.NameSpace session = currentItem.Session;
                                string[] addresses;
                                using (new ComObjectReleaser(session))
                                {
                                    // The session's MAPIOBJECT is fetched by reflection and passed
                                    // to AdrBookUtil, which is disposed once the list is expanded.
                                    Object pSession = session.GetType().InvokeMember("MAPIOBJECT", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetProperty, Type.DefaultBinder, session, null);
                                    using (OSM_MAPI.AdrBookUtil util = new OSM_MAPI.AdrBookUtil(pSession))
                                    {
                                        // The result is split on newlines into alternating name
                                        // and address lines.
                                        addresses = util.GetSmtpAddressesByDistributionList(ae.MAPIOBJECT).Split('\n');
                                    }
                                }
                                int num = addresses.Length;
                                // An odd count drops the last line so every pair is complete: 5
                                // lines give 4, read as the pairs (0,1) and (2,3).
                                if ((num & 1) == 1)
                                    num--;

                                for (int j = 0; j < num; j += 2)
                                {
                                    string smtpAddress = addresses[j + 1];
                                    // Members with an empty address are skipped. Each kept member
                                    // takes the list recipient's type and is not checked for the
                                    // suffix, so the online and offline flags stay as they were.
                                    if (!string.IsNullOrEmpty(smtpAddress))
                                    {
                                        RecipientInfo ri = new RecipientInfo();
                                        ri.Address = smtpAddress;
                                        ri.Name = addresses[j];
                                        ri.Type = r.Type;
                                        recInfo.Add(ri);
                                        this.AppendAddressToNotification(smtpAddress);
                                    }
                                }
                                if (!this.bAddressListDetected)
                                    this.bAddressListDetected = true;
                            }
                            else
                                if (ae.Type == "EX")
                                {
                                    object entry = ae.MAPIOBJECT;
                                    using (new ComObjectReleaser(entry))
                                    {
                                        string[] addrs = MAPI.GetMAPIProperties(entry, 0x800F101Eu);
                                        if (addrs != null)
                                        {
                                            foreach (string s in addrs)
                                            {
                                                if (s.StartsWith("SMTP:", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    addr = s.Substring(5).Trim();
                                                    break;
                                                }
                                            }
                                        }
                                        if (addr == null)
                                            addr = MAPI.GetMAPIPropertyString(entry, 0x39FE001Eu);
                                    }
                                }
                                else
                                    addr = ae.Address;

                            if (!string.IsNullOrEmpty(addr))
                            {
                                RecipientInfo ri = new RecipientInfo();
                                ri.Name = r.Name;
                                // An exact, case-sensitive match; it records whether the display
                                // name was just the address, so the name can follow the stripped
                                // address below.
                                bool bUseName = ri.Name.Equals(addr);
                                if (addr.EndsWith(Properties.Settings.Default.EmailServerDomain, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    addr = addr.Substring(0, addr.Length - Properties.Settings.Default.EmailServerDomain.Length);
                                    if (!this.bOfflineAddressDetected)
                                        this.bOfflineAddressDetected = true;
                                }
                                else
                                    if (!this.bOnlineAddressDetected)
                                        this.bOnlineAddressDetected = true;

                                ri.Address = addr;
                                if (bUseName)
                                    ri.Name = addr;
                                ri.Type = r.Type;
                                recInfo.Add(ri);
                                this.AppendAddressToNotification(addr);
                            }
                        }
                    }
                }
            }
            // Empty when no address was collected.
            string_to = (str_to == null) ? "" : str_to.ToString();
        }

        public static string UrlEncode(string value)
        {
            return HttpUtility.UrlEncode(value, Encoding.UTF8);
        }

        /// <summary>
        /// With addDomain, the call needs an online address or an address list; without it, the
        /// call needs an offline address. If the needed flag is missing, it returns false and
        /// leaves the recipients untouched.
        /// </summary>
        public bool RebuildAddresses(bool addDomain)
        {
            if (addDomain)
            {
                if (!bOnlineAddressDetected && !this.bAddressListDetected)
                    return false;
            }
            else
                if (!this.bOfflineAddressDetected)
                    return false;

            Microsoft.Office.Interop.Outlook.Recipients recipients = currentItem.Recipients;
            using (new ComObjectReleaser(recipients))
            {
                // Removing index 1 until none remain clears the collection whatever its size.
                // Recipients are then re-added from the snapshot, so a distribution list is
                // replaced by its expanded members and recipients with an empty address are
                // dropped.
                while (recipients.Count > 0)
                    recipients.Remove(1);
                foreach (RecipientInfo r in recInfo)
                {
                    string addr = r.Address;
                    // A separate display name is kept only when the name has no '@' and differs,
                    // ignoring case and outer spaces, from the address before the suffix is added.
                    bool BothNameAndAddress = (r.Name.IndexOf('@') < 0) && (!addr.Trim().Equals(r.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));
                    if (addDomain)
                        addr += Properties.Settings.Default.EmailServerDomain;
                    string recipClause = BothNameAndAddress ? string.Format("<{0}> {1}", addr, r.Name) : addr;
                    Microsoft.Office.Interop.Outlook.Recipient recip = recipients.Add(recipClause);

                    using (new ComObjectReleaser(recip))
                    {
                        recip.Type = r.Type;
                    }
                }
                recipients.ResolveAll();
            }
            // The flags are flipped so a repeat call in the same direction returns false and a
            // call in the other direction proceeds; after the suffix is added, every address
            // counts as offline.
            if (this.bAddressListDetected)
                this.bAddressListDetected = false;
            if (addDomain)
            {
                this.bOfflineAddressDetected = true;
                this.bOnlineAddressDetected = false;
            }
            else
            {
                this.bOnlineAddressDetected = true;
                this.bOfflineAddressDetected = false;
            }
            return true;
        }

        /// <summary>
        /// Disposal releases the wrapped COM object and ignores null. It is used in using blocks,
        /// so the release happens on leaving the block, even on an exception.
        /// </summary>
        public struct ComObjectReleaser : IDisposable
        {
            private object _value;

            public ComObjectReleaser(object value)
            {
                _value = value;
            }

            public void Dispose()
            {
                if (_value != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_value);
            }
        }
    }
}
