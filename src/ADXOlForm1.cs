/*
 * Shows a checkbox in an Outlook mail inspector pane that decides whether the outgoing message is
 * processed. Before the pane shows, it takes the inspector's mail item and hides itself for sent
 * items. Otherwise it sets the checkbox from availability and settings, registers with the add-in
 * module's HarnessProcessor and subscribes to availability changes. StartProcessing rewrites the
 * recipients with the server domain suffix through CollectRecipients, saves the item and turns off
 * RTF on the message. Disposal unregisters the pane and releases the COM item and its user
 * properties.
 */
using System;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using AddinExpress.OL;
using AddinExpress.MSO;
using System.Web;
using OSM_MAPI;

namespace QuadaTor
{
    public class ADXOlForm1 : ADXOlForm, IEmailFormArea
    {
        #region fields
        private System.Windows.Forms.CheckBox chkSend;
        private System.ComponentModel.IContainer components;
        private Outlook.MailItem currentItem;
        private Outlook.UserProperties   currentItemProps;
        /// <summary>
        /// Null until the user clicks the checkbox; after that, the user's choice overrides the
        /// RNTracking_Enabled default whenever availability is applied again.
        /// </summary>
        private bool? chkSendByUser;
        /// <summary>
        /// True only while SetTrackingAvailable changes the checkbox, so chkSend_CheckedChanged
        /// does not record that change as a user choice.
        /// </summary>
        private bool chkSendIsBeingSet;
        #endregion

        #region Constructor, Destructor, Initialization

        public ADXOlForm1()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Unregisters from the HarnessProcessor and releases the mail item and user properties
            // before the base disposal.
            ADXOlForm1_ADXBeforeInspectorSubpaneClose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADXOlForm1));
            this.chkSend = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chkSend
            // 
            resources.ApplyResources(this.chkSend, "chkSend");
            this.chkSend.Name = "chkSend";
            this.chkSend.UseVisualStyleBackColor = true;
            this.chkSend.CheckedChanged += new System.EventHandler(this.chkSend_CheckedChanged);
            // 
            // ADXOlForm1
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.chkSend);
            this.Name = "ADXOlForm1";
            this.ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(this.ADXOlForm1_ADXBeforeFormShow);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private void ADXOlForm1_ADXBeforeFormShow()
        {
            Outlook.Inspector ins = (Outlook.Inspector)this.InspectorObj; 
            this.currentItem = (Outlook.MailItem)ins.CurrentItem;
            // A sent message gets no checkbox: the pane hides and skips both registration and the
            // availability subscription.
            if (currentItem.Sent)
            {
                this.Visible = false;
                return;
            }
             
            SetTrackingAvailable(AvailabilityManager.Instance.IsAvailable);
            IHarnessProcessorContainer cont = (IHarnessProcessorContainer)AddinModule;
            // Registers this pane, as an IEmailFormArea, with the module's HarnessProcessor; the
            // Unregister call in ADXOlForm1_ADXBeforeInspectorSubpaneClose undoes it.
            cont.HarnessProcessor.Register(this);
            AvailabilityManager.Instance.AvailablilityChanged += this.Instance_AvailablilityChanged;
            // Raising right after subscribing runs Instance_AvailablilityChanged at once, which
            // applies SetTrackingAvailable(true) a second time.
            AvailabilityManager.Instance.RaiseAvailabilityChanged();
        }

        /// <summary>
        /// When unavailable, the box is disabled and cleared. When available, it is enabled and set
        /// to the user's last choice or, if there is none, to RNTracking_Enabled. In both cases the
        /// whole pane's visibility follows RNTracking_Visible.
        /// </summary>
        private void SetTrackingAvailable(bool available)
        {
            this.chkSendIsBeingSet = true;
            if (!available)
            {
                this.chkSend.Enabled = false;
                this.chkSend.Checked = false;
            }
            else
            {
                this.chkSend.Enabled = true;
                this.chkSend.Checked = (this.chkSendByUser == null ? Properties.Settings.Default.RNTracking_Enabled : (bool)chkSendByUser);
            }
            this.Visible = Properties.Settings.Default.RNTracking_Visible;
            this.chkSendIsBeingSet = false;
        }

        void Instance_AvailablilityChanged(object sender, AvailabilityChangedEventArgs e)
        {
            // The event argument is not read; availability is always applied as true.
            SetTrackingAvailable(true);
        }

        private void ADXOlForm1_ADXBeforeInspectorSubpaneClose()
        {
            IHarnessProcessorContainer holder = (IHarnessProcessorContainer)AddinModule;
            if (holder != null)
            {
                holder.HarnessProcessor.Unregister(this); // remove the reference to the sub-pane    
                ReleaseCurrentItem();
            }
        }

        /// <summary>
        /// Each release has its own try, so a failure on the item does not stop the release of the
        /// user properties. Fields are nulled so a second call does nothing. The availability
        /// handler is removed only when the item release succeeds.
        /// </summary>
        private void ReleaseCurrentItem()
        {
            if (this.currentItem != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.currentItem);
                    this.currentItem = null;
                    AvailabilityManager.Instance.AvailablilityChanged -= this.Instance_AvailablilityChanged;
                }
                catch { } // if already released, don't try again
            }
            if (this.currentItemProps != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.currentItemProps);
                    this.currentItemProps = null;
                }
                catch { } // if already released, don't try again
            }
        }

        #endregion

        /// <summary>
        /// Fetched from the item on first use and cached until ReleaseCurrentItem releases it. It
        /// needs currentItem, which is set in ADXOlForm1_ADXBeforeFormShow.
        /// </summary>
        public Outlook.UserProperties ItemUserProperties
        {
            get
            {
                if (this.currentItemProps == null)
                    this.currentItemProps = this.currentItem.UserProperties;
                return this.currentItemProps;
            }
        }

        /// <summary>
        /// Reads and writes BodyFormat by late binding on any object that exposes it. Returns true
        /// only when the format was changed to 2; a body already at 2, or any exception, gives
        /// false.
        /// </summary>
        private static bool ConvertToHtml(object currentItem)
        {
            // 2 = olFormatHTML
            try
            {
                int format = Convert.ToInt32(currentItem.GetType().InvokeMember("BodyFormat", System.Reflection.BindingFlags.GetProperty, Type.DefaultBinder, currentItem, null));
                if (format != 2)
                {
                    currentItem.GetType().InvokeMember("BodyFormat", System.Reflection.BindingFlags.SetProperty, Type.DefaultBinder, currentItem, new object[] { 2 });
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Rewrites the recipients with the domain suffix appended through RebuildAddresses(true);
        /// if that happened, the item is saved and RTF is turned off on the message. Returns false
        /// on every path, and exceptions are logged rather than thrown.
        /// </summary>
        public bool StartProcessing()
        {
            
            CollectRecipients col = new CollectRecipients(this.currentItem);
            try
            {
                if (col.RebuildAddresses(true))
                {
                    currentItem.Save();
                        ProhibitRtfAndWinmailDat();
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Error", ex.Message + ex.StackTrace);
            }
            return false;
        }

        public void Save()
        {
            currentItem.Save();
        }

        /// <summary>
        /// Passes the item's MAPIOBJECT to MAPIWrapper.SetMessageNotUsingRtf and releases it when
        /// the call ends, even if the call throws.
        /// </summary>
        public void ProhibitRtfAndWinmailDat()
        {
            MAPIWrapper mapi = new MAPIWrapper();
            object message = currentItem.MAPIOBJECT;
            using (new CollectRecipients.ComObjectReleaser(message))
                mapi.SetMessageNotUsingRtf(message);
        }
        
        public bool DoProcess
        {
            get
            {
                // A disabled box counts as off even when checked.
                return this.chkSend.Checked && this.chkSend.Enabled;
            }
        }

        private void chkSend_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.chkSendIsBeingSet)
                this.chkSendByUser = chkSend.Checked;
        }
    }
}
