/*
 * Serves as the base for firmware-loading wizard pages that share one LoadFirmwareContext.
 * Connection, Controller and ReconnectHelper read straight from Context, so Context must be
 * assigned before any of them, or OnResetPage, is used. Resetting the page disconnects an open
 * connection on a worker thread and discards any exception, so a failed disconnect never stops the
 * reset. The public timeouts are constants in milliseconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalvadorCommunicationsLibrary = Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public class LoadFirmwareWizardPage : WizardPageBase
    {
        public const Int32 CommandTimeoutMS = 1500;
        public const Int32 NewAllTimeoutMS = 5000;
        public const Int32 StoreTimeoutMS = 60000;

        private LoadFirmwareContext _context;

        public LoadFirmwareContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                NotifyPropertyChanged("Context");
            }
        }

        /// <summary>
        /// These three properties are forwarded live from the current Context, so assigning a new
        /// Context changes what they return.
        /// </summary>
        public ControllerConnection Connection { get { return _context.Connection; } }
        public Controller Controller { get { return _context.Controller; } }
        public ReconnectHelper ReconnectHelper { get { return _context.ReconnectHelper; } }

        protected LoadFirmwareWizardPage(String title, String description, WizardDialog dlg)
            : base(title, description, dlg)
        {
            // Only this constructor makes the page its own DataContext; the parameterless one
            // leaves DataContext unset.
            this.DataContext = this;
            this.PromptText = WizardPageBase.DefaultPromptText;
        }

        public LoadFirmwareWizardPage()
        {
            this.PromptText = WizardPageBase.DefaultPromptText;
        }

        public override void OnResetPage()
        {
            base.OnResetPage();
            if (Connection.IsConnected)
            {
                try
                {
                    // The call passes 500 to ExecuteInThread, and anything thrown is swallowed by
                    // the empty catch below.
                    CancelableOperation.ExecuteInThread((oc) =>
                    {
                        Connection.Disconnect();
                    }, new SimpleCommunicationsContext(), 500);
                }
                catch (Exception) { }
            }
        }
    }
}
