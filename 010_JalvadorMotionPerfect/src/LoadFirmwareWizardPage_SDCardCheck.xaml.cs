/*
 * A firmware-loading wizard page that asks the controller about its memory card, both when the
 * page opens and when Next is pressed. Each time it shows the error text from
 * LoadFirmwareContext.CheckMemoryCard, or a default message when that text is empty. Only a
 * passing check lets Next succeed, and PagePassed is raised first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Microsoft.Win32;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public partial class LoadFirmwareWizardPage_SDCardCheck : LoadFirmwareWizardPage
    {
        #region Public Events
        public event EventHandler PagePassed;
        #endregion

        /// <summary>
        /// The base constructor receives the page title and instruction strings; the parameterless
        /// constructor below passes neither.
        /// </summary>
        public LoadFirmwareWizardPage_SDCardCheck(WizardDialog dlg)
            : base(StringTable.StrSDCard, StringTable.StrMakeSureSDCardNotInserted, dlg)
        {
            InitializeComponent();
        }

        public LoadFirmwareWizardPage_SDCardCheck()
        {
            InitializeComponent();
        }

        #region Public Methods
        public override void OnActivatePage()
        {
            base.OnActivatePage();
            bool check_ok = false;
            // On activation check_ok is ignored, so the result here only sets the displayed
            // message.
            string error_msg = LoadFirmwareContext.CheckMemoryCard(Controller, Context.InBootMode, out check_ok);
            if (!string.IsNullOrEmpty(error_msg))
                __textMessage.Text = error_msg;
            else
                __textMessage.Text = StringTable.MsgMemoryCardBlind;
        }

        public override bool OnNextPage()
        {
            bool check_ok = false;
            // The check runs again rather than reusing the activation result, so Next reflects the
            // card state at the moment it is pressed.
            string error_msg = LoadFirmwareContext.CheckMemoryCard(Controller, Context.InBootMode, out check_ok);
            if (!string.IsNullOrEmpty(error_msg))
                __textMessage.Text = error_msg;
            else
                __textMessage.Text = StringTable.MsgMemoryCardBlind;

            // Subscribers hear of success only when the check passed, and before true is returned.
            if (check_ok && PagePassed != null)
                PagePassed(this, EventArgs.Empty);

            return check_ok;
        }
        #endregion
    }
}
