/*
 * Confirmation step of the firmware-load wizard. Each time the page is activated, it validates the
 * chosen file through the wizard context. It then shows either a plain confirmation text or a text
 * that embeds the returned warning. When there is a warning, moving to the next page is blocked
 * and the prompt is blank until ConfirmationDone is set. Both setters below recompute
 * CanMoveToNextPage and PromptText by the same rule.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class LoadFirmwareWizardPage_Confirm : LoadFirmwareWizardPage
    {
        private string _bodyText = string.Empty;

        public LoadFirmwareWizardPage_Confirm(WizardDialog dlg)
            : base(LocalResources.StringTable.StrConfirm, LocalResources.StringTable.StrConfirmLoadFirmwareDescription, dlg)
        {
            InitializeComponent();
        }

        public string BodyText
        {
            get { return _bodyText; }
            set
            {
                if (_bodyText != value)
                {
                    _bodyText = value;
                    NotifyPropertyChanged("BodyText");
                }
            }
        }

        public override bool SkipBackward
        {
            get { return true; }
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            bool isAccessible = false;
            // A null or empty warning means validation found nothing that needs an explicit
            // confirmation.
            string warning = Context.ValidateFile(out isAccessible);
            if (!string.IsNullOrEmpty(warning))
            {
                NeedsConfirmation = true;
                BodyText = string.Format(LocalResources.StringTable.StrFimwareLoadConfirmation_Warning, warning);
                // This is forced false because ConfirmationDone may still be true from an earlier
                // activation, and in that case the NeedsConfirmation setter would just have
                // allowed moving on.
                CanMoveToNextPage = false;
            }
            else
            {
                NeedsConfirmation = false;
                BodyText = LocalResources.StringTable.StrFimwareLoadConfirmation;
            }
            // This is reset last so every activation starts unconfirmed. If it was true, its
            // setter recomputes navigation: with a warning, !true || false gives false and an
            // empty prompt.
            ConfirmationDone = false;
        }

        private bool _needsConfirmation = false;
        public bool NeedsConfirmation
        {
            get { return _needsConfirmation; }
            private set
            {
                if (_needsConfirmation != value)
                {
                    _needsConfirmation = value;
                    NotifyPropertyChanged("NeedsConfirmation");
                }
                // This runs even when the value is unchanged, so each activation re-derives the
                // navigation state from both flags.
                CanMoveToNextPage = !_needsConfirmation || ConfirmationDone;
                if (CanMoveToNextPage)
                    PromptText = DefaultPromptText;
                else
                    PromptText = string.Empty;
            }
        }

        private bool _confirmationDone = false;
        public bool ConfirmationDone
        {
            get { return _confirmationDone; }
            set
            {
                if (_confirmationDone != value)
                {
                    _confirmationDone = value;
                    NotifyPropertyChanged("ConfirmationDone");
                    // Like the NeedsConfirmation setter, clearing this blocks moving on only when
                    // a confirmation is needed.
                    CanMoveToNextPage = !_needsConfirmation || _confirmationDone;
                    if (CanMoveToNextPage)
                        PromptText = DefaultPromptText;
                    else
                        PromptText = string.Empty;
                }
            }
        }
    }
}
