// Stand-in for Add-in Express (AddinExpress.MSO, AddinExpress.OL), the commercial framework that loads
// the add-in into Outlook; no registry serves it. It connects a module to the stand-in Outlook and raises
// its startup, shows the module's forms in each mail inspector and disposes them when it closes, passes
// the item-send event on to the module and connects item events to a folder.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public class ADXAddinModule
    {
        private readonly Dictionary<Outlook.MailInspector, ADXOlForm> forms = new Dictionary<Outlook.MailInspector, ADXOlForm>();
        /// <summary>Form types shown in every mail inspector.</summary>
        protected readonly List<Type> InspectorForms = new List<Type>();
        public event EventHandler AddinStartupComplete;
        public event Outlook.ItemSendEventHandler ItemSend;

        public Outlook.Application OutlookApp { get; private set; }

        public void Connect(Outlook.Application application)
        {
            OutlookApp = application;
            application.NewInspector += this.ShowForms;
            application.ItemSend += (object item, ref bool cancel) =>
            {
                if (ItemSend != null)
                    ItemSend(item, ref cancel);
            };
            if (AddinStartupComplete != null)
                AddinStartupComplete(this, EventArgs.Empty);
        }

        public ADXOlForm FormOf(Outlook.MailInspector inspector)
        {
            return forms[inspector];
        }

        private void ShowForms(Outlook.MailInspector inspector)
        {
            foreach (Type type in InspectorForms)
            {
                ADXOlForm form = (ADXOlForm)Activator.CreateInstance(type);
                forms[inspector] = form;
                inspector.Closed += form.Dispose;
                form.Show(Outlook.ComMarshaler.Wrap(inspector), this);
            }
        }
    }

    public abstract class ADXOutlookItemsEvents
    {
        private readonly ADXAddinModule module;

        protected ADXOutlookItemsEvents(ADXAddinModule module)
        {
            this.module = module;
        }

        public void ConnectTo(Outlook.OlDefaultFolders folder)
        {
            module.OutlookApp.GetDefaultFolder(folder).ItemAdd += this.ProcessItemAdd;
        }

        public abstract void ProcessItemAdd(object item);

        public abstract void ProcessItemChange(object item);

        public abstract void ProcessItemRemove();
    }
}

namespace AddinExpress.OL
{
    public class ADXOlForm : Form
    {
        public delegate void BeforeFormShow_EventHandler();
        public event BeforeFormShow_EventHandler ADXBeforeFormShow;

        public object InspectorObj { get; set; }
        public AddinExpress.MSO.ADXAddinModule AddinModule { get; set; }

        /// <summary>Shown unless the ADXBeforeFormShow handler hides it.</summary>
        internal void Show(object inspector, AddinExpress.MSO.ADXAddinModule module)
        {
            InspectorObj = inspector;
            AddinModule = module;
            Show();
            if (ADXBeforeFormShow != null)
                ADXBeforeFormShow();
        }
    }
}
