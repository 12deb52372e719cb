// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host program
// that loads the add-in and can't run here. The interfaces are COM imports implemented by plain classes;
// every object handed to the add-in is a real COM object (an RCW, made by ComMarshaler), so the add-in's
// Marshal.ReleaseComObject calls work as they do inside Outlook. The public classes are the host's side:
// they create, open, send and file mails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("0741c9ce-bec2-4e32-bf85-74a00f62979c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Inspector
    {
        object CurrentItem { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
    }

    [ComImport, Guid("195f038d-05cd-47d5-b67d-6cba98c46c0d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MailItem
    {
        bool Sent { get; }
        Recipients Recipients { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
        NameSpace Session { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
        UserProperties UserProperties { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
        object MAPIOBJECT { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
        void Save();
    }

    [ComImport, Guid("3aa3450c-a39b-42f6-9224-cfbb2ee3ef26"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Recipients
    {
        int Count { get; }
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))]
        Recipient Item(int Index);
        void Remove(int Index);
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))]
        Recipient Add(string Name);
        bool ResolveAll();
    }

    [ComImport, Guid("6ac0d130-aeb7-42f1-a8ad-e35ddd78754d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Recipient
    {
        string Name { get; }
        int Type { get; set; }
        AddressEntry AddressEntry { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
    }

    [ComImport, Guid("e179935a-b100-4ecf-a076-5823209838d4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface AddressEntry
    {
        string Type { get; }
        string Address { get; }
        object MAPIOBJECT { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
    }

    [ComImport, Guid("5548c2f3-1b85-40b0-9cf4-2c2b94a141d3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface NameSpace
    {
        object MAPIOBJECT { [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(ComMarshaler))] get; }
    }

    [ComImport, Guid("78f7fa46-d17c-46de-b345-46757f71c55b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface UserProperties
    {
    }

    [ComImport, Guid("0ea22d73-678a-4f8c-830e-976667006eee")]
    class ComObject
    {
    }

    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlDefaultFolders { olFolderSentMail = 5 }

    public delegate void ItemSendEventHandler(object Item, ref bool Cancel);

    /// <summary>
    /// Hands objects over as COM objects: each one gets a new RCW over its COM wrapper, cast once to every
    /// imported interface it has (without that, Mono crashes on a later call).
    /// </summary>
    public class ComMarshaler : ICustomMarshaler
    {
        private static readonly ComMarshaler instance = new ComMarshaler();
        private static readonly Type[] interfaces = typeof(ComMarshaler).Assembly.GetTypes().Where(t => t.IsInterface && t.IsImport).ToArray();

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }

        public static object Wrap(object value)
        {
            if (value == null)
                return value;
            IntPtr unknown = Marshal.GetIUnknownForObject(value);
            try
            {
                object rcw = Marshal.GetTypedObjectForIUnknown(unknown, typeof(ComObject));
                foreach (Type t in interfaces)
                    t.IsInstanceOfType(rcw);
                return rcw;
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        public IntPtr MarshalManagedToNative(object value)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(value));
        }

        public object MarshalNativeToManaged(IntPtr native)
        {
            GCHandle handle = GCHandle.FromIntPtr(native);
            object value = handle.Target;
            handle.Free();
            return Wrap(value);
        }

        public void CleanUpNativeData(IntPtr native) { }

        public void CleanUpManagedData(object value) { }

        public int GetNativeDataSize() { return -1; }
    }

    /// <summary>A MAPIOBJECT: MAPI properties by tag.</summary>
    public class PropertyBag : Dictionary<uint, object>
    {
    }

    public class Application
    {
        public readonly Session Session = new Session();
        public readonly Folder SentItems = new Folder();
        /// <summary>Mails handed to the transport, as they went out.</summary>
        public readonly List<Mail> Transport = new List<Mail>();
        public event Action<MailInspector> NewInspector;
        public event ItemSendEventHandler ItemSend;

        public Mail CreateMail()
        {
            return new Mail(Session);
        }

        /// <summary>Only Sent Items is kept.</summary>
        public Folder GetDefaultFolder(OlDefaultFolders folder)
        {
            return SentItems;
        }

        public MailInspector Display(Mail mail)
        {
            mail.Inspector = new MailInspector(mail);
            if (NewInspector != null)
                NewInspector(mail.Inspector);
            return mail.Inspector;
        }

        /// <summary>
        /// Outlook files the sent message itself in Sent Items; here Sent Items gets a new Mail
        /// that shares the very same MailRecipient objects but carries none of the mail's
        /// Properties and not its Saved flag.
        /// </summary>
        public void Send(Mail mail)
        {
            bool cancel = false;
            if (ItemSend != null)
                ItemSend(ComMarshaler.Wrap(mail), ref cancel);
            if (cancel)
                return;
            Transport.Add(mail);
            mail.Sent = true;
            if (mail.Inspector != null)
                mail.Inspector.Close();
            Mail copy = CreateMail();
            copy.Sent = true;
            copy.RecipientList.Items.AddRange(mail.RecipientList.Items);
            SentItems.Add(copy);
        }
    }

    public class Folder
    {
        public readonly List<Mail> Items = new List<Mail>();
        public event Action<object> ItemAdd;

        public void Add(Mail mail)
        {
            Items.Add(mail);
            if (ItemAdd != null)
                ItemAdd(ComMarshaler.Wrap(mail));
        }
    }

    public class MailInspector : Inspector
    {
        public readonly Mail Mail;
        public event Action Closed;

        internal MailInspector(Mail mail)
        {
            Mail = mail;
        }

        public object CurrentItem { get { return Mail; } }

        /// <summary>
        /// Outlook's Inspector.Close takes a save mode argument; this one takes none, saves nothing
        /// and only detaches the inspector from its mail and raises Closed.
        /// </summary>
        public void Close()
        {
            Mail.Inspector = null;
            if (Closed != null)
                Closed();
        }
    }

    public class Mail : MailItem
    {
        private readonly Session session;
        private readonly UserProperties userProperties = new PropertyList();
        public readonly RecipientList RecipientList = new RecipientList();
        public readonly PropertyBag Properties = new PropertyBag();
        public MailInspector Inspector;
        public bool Saved;

        internal Mail(Session session)
        {
            this.session = session;
        }

        public bool Sent { get; set; }
        public Recipients Recipients { get { return RecipientList; } }
        public NameSpace Session { get { return session; } }
        public UserProperties UserProperties { get { return userProperties; } }
        public object MAPIOBJECT { get { return Properties; } }

        /// <summary>
        /// Outlook's Save writes the item to its store; here it only sets the Saved flag, which the
        /// tests and the example read back.
        /// </summary>
        public void Save()
        {
            Saved = true;
        }
    }

    public class RecipientList : Recipients
    {
        public readonly List<MailRecipient> Items = new List<MailRecipient>();

        public int Count { get { return Items.Count; } }

        public Recipient Item(int Index)
        {
            return Items[Index - 1];
        }

        public void Remove(int Index)
        {
            Items.RemoveAt(Index - 1);
        }

        /// <summary>Takes "address" or "&lt;address&gt; Display Name", resolved by ResolveAll.</summary>
        public Recipient Add(string Name)
        {
            MailRecipient recipient = new MailRecipient(Name, null, OlMailRecipientType.olTo);
            Items.Add(recipient);
            return recipient;
        }

        public MailRecipient Add(string name, AddressBookEntry entry, OlMailRecipientType type)
        {
            MailRecipient recipient = new MailRecipient(name, entry, type);
            Items.Add(recipient);
            return recipient;
        }

        /// <summary>
        /// Outlook resolves names against its address books and returns false if any stay
        /// unresolved; here each recipient without an entry gets an SMTP entry made from its own
        /// text, and the result is true.
        /// </summary>
        public bool ResolveAll()
        {
            foreach (MailRecipient r in Items.Where(r => r.Entry == null))
            {
                string address = r.Name;
                if (address.StartsWith("<"))
                {
                    int end = address.IndexOf('>');
                    r.Name = address.Substring(end + 1).Trim();
                    address = address.Substring(1, end - 1);
                }
                r.Entry = new AddressBookEntry("SMTP", address);
            }
            return true;
        }
    }

    public class MailRecipient : Recipient
    {
        public AddressBookEntry Entry;

        public MailRecipient(string name, AddressBookEntry entry, OlMailRecipientType type)
        {
            Name = name;
            Entry = entry;
            Type = (int)type;
        }

        public string Name { get; set; }
        public int Type { get; set; }
        public AddressEntry AddressEntry { get { return Entry; } }
    }

    public class AddressBookEntry : AddressEntry
    {
        public readonly PropertyBag Properties = new PropertyBag();

        public AddressBookEntry(string type, string address)
        {
            Type = type;
            Address = address;
        }

        public string Type { get; private set; }
        public string Address { get; private set; }
        public object MAPIOBJECT { get { return Properties; } }
    }

    public class Session : NameSpace
    {
        public readonly PropertyBag Properties = new PropertyBag();

        public object MAPIOBJECT { get { return Properties; } }
    }

    class PropertyList : UserProperties
    {
    }
}
