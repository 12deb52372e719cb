using System;
using System.Collections.Generic;
using System.Linq;
using CheckBox = System.Windows.Forms.CheckBox;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using OSM_MAPI;
using Xunit;

namespace QuadaTor.Tests
{
    /// <summary>
    /// Each test loads AddinModule into a new stand-in Outlook, as the example does, and closes its
    /// inspectors after, so that no pane is left for Mono to finalize at exit.
    /// </summary>
    public class AddinTests : IDisposable
    {
        /// <summary>
        /// The unchanged renderings of NewMail's two recipients: Ann Lee as To (1) and bob as CC
        /// (2).
        /// </summary>
        private const string Ann = "Ann Lee <ann@example.com> 1", Bob = "bob@example.org <bob@example.org> 2";
        private readonly Application outlook = new Application();
        private readonly AddinModule module = new AddinModule();
        private readonly List<MailInspector> inspectors = new List<MailInspector>();

        public AddinTests()
        {
            // Records every inspector that Display opens, including ones a test does not keep, so
            // that Dispose can close them all.
            outlook.NewInspector += inspectors.Add;
            module.Connect(outlook);
        }

        public void Dispose()
        {
            inspectors.ForEach(i => i.Close());
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private Mail NewMail()
        {
            Mail mail = outlook.CreateMail();
            mail.RecipientList.Add("Ann Lee", new AddressBookEntry("SMTP", "ann@example.com"), OlMailRecipientType.olTo);
            mail.RecipientList.Add("bob@example.org", new AddressBookEntry("SMTP", "bob@example.org"), OlMailRecipientType.olCC);
            return mail;
        }

        private static string[] Recipients(Mail mail)
        {
            // r.Type is an int, so a CC recipient ends in " 2".
            return mail.RecipientList.Items.Select(r => r.Name + " <" + r.Entry.Address + "> " + r.Type).ToArray();
        }

        private CheckBox ChkSend(MailInspector inspector)
        {
            return (CheckBox)module.FormOf(inspector).Controls["chkSend"];
        }

        [Fact]
        public void TrackedSendAddsTheDomainSavesAndTurnsRtfOff()
        {
            Mail mail = NewMail();
            outlook.Display(mail);
            // Display comes first because HarnessProcessor processes only a mail whose pane is
            // registered; a mail without a pane goes out untouched.
            outlook.Send(mail);

            Assert.Equal(new[] { mail }, outlook.Transport);
            Assert.Equal(new[] { "Ann Lee <ann@example.com.mail.tracking.example> 1",
                "bob@example.org.mail.tracking.example <bob@example.org.mail.tracking.example> 2" }, Recipients(mail));
            Assert.True(mail.Saved);
            Assert.Equal(false, mail.Properties[MAPIWrapper.PR_SEND_RICH_INFO]);
        }

        [Fact]
        public void UntickedBoxSurvivesAvailabilityChangeAndTheMailGoesOutAsTyped()
        {
            Mail mail = NewMail();
            CheckBox chkSend = ChkSend(outlook.Display(mail));
            chkSend.Checked = false;
            // Raised after unticking, to check that the availability handler does not tick the box
            // again.
            AvailabilityManager.Instance.RaiseAvailabilityChanged();
            outlook.Send(mail);

            Assert.False(chkSend.Checked);
            Assert.Equal(new[] { Ann, Bob }, Recipients(mail));
            Assert.False(mail.Saved);
        }

        [Fact]
        public void OnlyTheSentMailIsRewritten()
        {
            Mail sent = NewMail(), other = NewMail();
            outlook.Display(other);
            outlook.Display(sent);
            // Both panes are registered, but ProcessItemSend matches panes to the sent item by
            // IUnknown pointer, so only the pane of sent is processed.
            outlook.Send(sent);

            Assert.True(sent.Saved);
            Assert.Equal(new[] { Ann, Bob }, Recipients(other));
            Assert.False(other.Saved);
        }

        [Fact]
        public void PaneFollowsTheSettingsAndIsHiddenForASentMail()
        {
            Mail sent = NewMail();
            // Marked as sent before display, so the pane should come up hidden.
            sent.Sent = true;
            Assert.False(module.FormOf(outlook.Display(sent)).Visible);

            // The settings are shared static state, so the finally block restores them for the
            // tests that follow.
            Properties.Settings.Default.RNTracking_Enabled = false;
            Properties.Settings.Default.RNTracking_Visible = false;
            try
            {
                MailInspector inspector = outlook.Display(NewMail());
                Assert.False(ChkSend(inspector).Checked);
                Assert.True(ChkSend(inspector).Enabled);
                Assert.False(module.FormOf(inspector).Visible);
            }
            finally
            {
                Properties.Settings.Default.RNTracking_Enabled = true;
                Properties.Settings.Default.RNTracking_Visible = true;
            }
        }

        [Fact]
        public void ClosingTheInspectorDisposesAndUnregistersThePane()
        {
            Mail mail = NewMail();
            MailInspector inspector = outlook.Display(mail);
            inspector.Close();
            // The pane was closed before sending, so no registered pane matches the mail and its
            // recipients stay as typed.
            outlook.Send(mail);

            Assert.True(module.FormOf(inspector).IsDisposed);
            Assert.Equal(new[] { Ann, Bob }, Recipients(mail));
        }

        [Fact]
        public void SentItemsCopyIsStrippedOnlyWhenSentWithTheDomain()
        {
            Mail tracked = NewMail(), untracked = NewMail();
            outlook.Display(tracked);
            outlook.Send(tracked);
            ChkSend(outlook.Display(untracked)).Checked = false;
            outlook.Send(untracked);
            Mail unsent = outlook.CreateMail();
            // The null entry is filled by ResolveAll with an SMTP entry whose address equals the
            // name; the mail is filed directly, without Send, so it never went out with the domain
            // and must not be stripped.
            unsent.RecipientList.Add("ann@example.com.mail.tracking.example", null, OlMailRecipientType.olTo);
            unsent.RecipientList.ResolveAll();
            outlook.SentItems.Add(unsent);

            Mail[] copies = outlook.SentItems.Items.ToArray();
            Assert.Equal(new[] { Ann, Bob }, Recipients(copies[0]));
            Assert.True(copies[0].Saved);
            Assert.False(copies[1].Saved);
            Assert.Equal(new[] { "ann@example.com.mail.tracking.example <ann@example.com.mail.tracking.example> 1" }, Recipients(unsent));
            Assert.False(unsent.Saved);
        }

        [Fact]
        public void ExchangeRecipientsTakeTheFirstSmtpProxyThenTheSmtpAddressElseAreDropped()
        {
            Mail mail = outlook.CreateMail();
            AddressBookEntry proxied = new AddressBookEntry("EX", "/o=Example/cn=ann"), plain = new AddressBookEntry("EX", "/o=Example/cn=bob");
            proxied.Properties[0x800F101Eu] = new[] { "X400:c=US;a= ;p=Example", "smtp: ann@example.com ", "SMTP:lee@example.com" };
            plain.Properties[0x800F101Eu] = new[] { "X400:c=US;a= ;p=Example" };
            // Bob has no smtp proxy, so his address comes from this property; Nobody has neither
            // and is missing from the result.
            plain.Properties[0x39FE001Eu] = "bob@example.org";
            mail.RecipientList.Add("Ann Lee", proxied, OlMailRecipientType.olTo);
            mail.RecipientList.Add("Bob", plain, OlMailRecipientType.olCC);
            mail.RecipientList.Add("Nobody", new AddressBookEntry("EX", "/o=Example/cn=nobody"), OlMailRecipientType.olBCC);
            outlook.Display(mail);
            outlook.Send(mail);

            Assert.Equal(new[] { "Ann Lee <ann@example.com.mail.tracking.example> 1", "Bob <bob@example.org.mail.tracking.example> 2" }, Recipients(mail));
        }

        [Fact]
        public void SecondRebuildInTheSameDirectionChangesNothing()
        {
            Mail mail = NewMail();
            // Wrapped so that the cast to MailItem sees a COM object, as the add-in does in
            // Outlook.
            CollectRecipients col = new CollectRecipients((MailItem)ComMarshaler.Wrap(mail));
            Assert.True(col.RebuildAddresses(true));
            string[] rebuilt = Recipients(mail);

            // The addresses already carry the domain, so a second rebuild in the same direction
            // reports no change.
            Assert.False(col.RebuildAddresses(true));
            Assert.Equal(rebuilt, Recipients(mail));
        }

        [Fact]
        public void OfficeVersionIsReadFromCurVerElseNine()
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer"))
                key.SetValue("", "Outlook.Application.16");
            Assert.Equal(16, OutlookUtil.GetOfficeVersion());

            // With the key tree gone, GetOfficeVersion falls back to 9, and no key is left behind
            // for other tests.
            Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application");
            Assert.Equal(9, OutlookUtil.GetOfficeVersion());
        }
    }
}
