// The host's part and no more: loads AddinModule into the stand-in Outlook, composes a mail to the
// recipients on the command line, sends it and prints what the add-in did.
using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using OSM_MAPI;
using QuadaTor;

/// <summary>
/// Each argument other than the --untracked flag is one recipient, optionally prefixed cc: or bcc:
/// and optionally written as Name &lt;address&gt;.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        Application outlook = new Application();
        AddinModule module = new AddinModule();
        module.Connect(outlook);
        Mail mail = outlook.CreateMail();
        foreach (string arg in args.Where(a => a != "--untracked"))
        {
            string text = arg;
            OlMailRecipientType type = OlMailRecipientType.olTo;
            if (text.StartsWith("cc:"))
                type = OlMailRecipientType.olCC;
            else if (text.StartsWith("bcc:"))
                type = OlMailRecipientType.olBCC;
            if (type != OlMailRecipientType.olTo)
                text = text.Substring(text.IndexOf(':') + 1);
            int open = text.IndexOf('<');
            string address = open < 0 ? text : text.Substring(open + 1).TrimEnd('>');
            mail.RecipientList.Add(open < 0 ? text : text.Substring(0, open).Trim(), new AddressBookEntry("SMTP", address), type);
        }
        MailInspector inspector = outlook.Display(mail);
        // The pane exists only after Display, because the module builds it in its NewInspector
        // handler; FormOf throws for an inspector that never got one.
        System.Windows.Forms.Form pane = module.FormOf(inspector);
        System.Windows.Forms.CheckBox chkSend = (System.Windows.Forms.CheckBox)pane.Controls["chkSend"];
        if (args.Contains("--untracked"))
            chkSend.Checked = false;
        Console.WriteLine("pane: visible {0}, enabled {1}, ticked {2}", pane.Visible, chkSend.Enabled, chkSend.Checked);
        // Send runs the add-in's item-send handler, then files a Sent Items copy whose ItemAdd
        // handler also runs, all before returning, so the prints below see the final state.
        outlook.Send(mail);
        Print("to the transport:", mail);
        // The key is present only if the add-in wrote PR_SEND_RICH_INFO into the mail's MAPI
        // property bag.
        Console.WriteLine("saved: {0}, not using RTF: {1}", mail.Saved, mail.Properties.ContainsKey(MAPIWrapper.PR_SEND_RICH_INFO));
        Print("in Sent Items:", outlook.SentItems.Items[0]);
    }

    static void Print(string heading, Mail mail)
    {
        Console.WriteLine(heading);
        // Type is stored as an int, so the cast prints the enum name, for example 2 as olCC.
        foreach (MailRecipient r in mail.RecipientList.Items)
            Console.WriteLine("  {0} <{1}> {2}", r.Name, r.Entry.Address, (OlMailRecipientType)r.Type);
    }
}
