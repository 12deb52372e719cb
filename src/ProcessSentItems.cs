/*
 * Handles items added to an Outlook items collection watched through Add-in Express. When a sent
 * mail arrives, it rebuilds the recipients without the server domain suffix and saves the mail.
 * Other item types, unsent mail, changes and removals are ignored, and any exception is swallowed.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;

namespace QuadaTor
{
public class ProcessSentItems : ADXOutlookItemsEvents
{
    public ProcessSentItems(ADXAddinModule module)
        : base(module)
    {
    }

    public const string USERPROPERTY_HTMLSNIPPET = "QuadaTor Html Snippet";
    public const string USERPROPERTY_HTMLBACKUP = "QuadaTor Html Backup";
    public const string USERPROPERTY_TEXTBACKUP = "QuadaTor Plain Text Backup";

    public override void ProcessItemAdd(object item)
    {
        Outlook.MailItem newmail = item as Outlook.MailItem;
        if (newmail == null)
            return;
        try
        {
            if (newmail.Sent)
            {
                CollectRecipients cr = new CollectRecipients(newmail);

                // RebuildAddresses(false) returns false unless an address carried the suffix, so
                // mail without one is not saved.
                if (cr.RebuildAddresses(false))
                {
                    newmail.Save();
                }
            }
        }
        catch (System.Exception)
        {
        }
    }

    public override void ProcessItemChange(object item)
    {
    }

    public override void ProcessItemRemove()
    {
    }
}
}
