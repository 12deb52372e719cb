using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;

namespace QuadaTor
{
    /// <summary>
    /// The module Outlook creates when it loads the add-in: shows ADXOlForm1 in mail inspectors, hands
    /// each mail being sent to its harness processor and strips the tracking domain in Sent Items.
    /// </summary>
    public class AddinModule : ADXAddinModule, IHarnessProcessorContainer
    {
        #region fields
        private HarnessProcessor harnessProcessor = new HarnessProcessor();
        private ProcessSentItems sentItemsEvents;
        #endregion

        public AddinModule()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.InspectorForms.Add(typeof(ADXOlForm1));
            this.AddinStartupComplete += new System.EventHandler(this.AddinModule_AddinStartupComplete);
            this.ItemSend += new Outlook.ItemSendEventHandler(this.AddinModule_ItemSend);
        }

        public HarnessProcessor HarnessProcessor
        {
            get { return this.harnessProcessor; }
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            this.sentItemsEvents = new ProcessSentItems(this);
            this.sentItemsEvents.ConnectTo(Outlook.OlDefaultFolders.olFolderSentMail);
        }

        private void AddinModule_ItemSend(object Item, ref bool Cancel)
        {
            this.harnessProcessor.ProcessItemSend(Item);
        }
    }
}
