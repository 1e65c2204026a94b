/*
 * Content of a task dialog that shows the IP, subnet and gateway read from a controller next to
 * the values stored in a file, and asks the user what to do about them. The constructor fills both
 * columns and marks every field whose file value differs from the controller's. It also wires
 * three buttons, and each one stores a choice in UserChoice and then closes the host dialog. The
 * caller reads UserChoice after the dialog closes. KeepCurrent is set first, so closing the dialog
 * without a button gives KeepCurrent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    public partial class MC_CONFIG_IPResolveAction : UserControl
    {
        /// <summary>
        /// Controller values arrive as plain strings, and file values as parameters read through
        /// Value. A null argument leaves its text box unchanged.
        /// </summary>
        public MC_CONFIG_IPResolveAction(Sid.Windows.Controls.TaskDialogWindow host, string fileName, 
                                         string controllerIP, string controllerSubNet, string controllerGateway,
                                         SharedLibrary.IMCConfigParameter fileIP, SharedLibrary.IMCConfigParameter fileSubNet, SharedLibrary.IMCConfigParameter fileGateway)
        {
            UserChoice = Action.KeepCurrent;
            _host = host;
            this.FileName = fileName;

            // DataContext is set before InitializeComponent so that XAML bindings to FileName
            // resolve.
            this.DataContext = this;
            InitializeComponent();

            // Only the title is built from the escaped name. In WPF access-key text a doubled
            // underscore shows one literal underscore, so a name like "MC_CONFIG" is passed as
            // "MC__CONFIG".
            string safeFileName = this.FileName.Replace("_", "__");
            (__btnUpdateFromController.Header as Sid.Windows.Controls.TaskDialogCommandButtonHeader).Title = String.Format(LocalResources.StringTable.StrUpdateX, safeFileName);
            (__btnUpdateFromController.Header as Sid.Windows.Controls.TaskDialogCommandButtonHeader).Details = String.Format(LocalResources.StringTable.StrUpdateXFromController, this.FileName);
            (__btnKeepCurrent.Header as Sid.Windows.Controls.TaskDialogCommandButtonHeader).Details = String.Format(LocalResources.StringTable.StrNoChangeInXDetails, this.FileName);
            (__btnRemoveSettings.Header as Sid.Windows.Controls.TaskDialogCommandButtonHeader).Details = String.Format(LocalResources.StringTable.StrRemoveSettingsFromX, this.FileName);

            if (null != controllerIP)
            {
                __IP_Controller.Text = controllerIP.ToString();
            }
            if (null != controllerSubNet)
            {
                __SubNet_Controller.Text = controllerSubNet.ToString();
            }
            if (null != controllerGateway)
            {
                __Gateway_Controller.Text = controllerGateway.ToString();
            }
            if (null != fileIP)
            {
                __IP_File.Text = fileIP.Value;
            }
            if (null != fileSubNet)
            {
                __SubNet_File.Text = fileSubNet.Value;
            }
            if (null != fileGateway)
            {
                __Gateway_File.Text = fileGateway.Value;
            }
            if (null != fileIP)
            {
                if (!String.Equals(__IP_Controller.Text, __IP_File.Text))
                {
                    __IP_Warning.Visibility = Visibility.Visible;
                    // The brush comes from this control's own resources; the cast gives null if
                    // that resource is not a Brush.
                    __IP_File.Foreground = (this.Resources["DifferenceBrush"] as Brush);
                }
            }
            if (null != fileSubNet)
            {
                if (!String.Equals(__SubNet_Controller.Text, __SubNet_File.Text))
                {
                    __SubNet_Warning.Visibility = Visibility.Visible;
                    __SubNet_File.Foreground = (this.Resources["DifferenceBrush"] as Brush);
                }
            }
            if (null != fileGateway)
            {
                if (!String.Equals(__Gateway_Controller.Text, __Gateway_File.Text))
                {
                    __Gateway_Warning.Visibility = Visibility.Visible;
                    __Gateway_File.Foreground = (this.Resources["DifferenceBrush"] as Brush);
                }
            }

            // Each handler stores its choice before closing the host, so UserChoice is already set
            // when the dialog returns to its caller.
            __btnUpdateFromController.Click += (s, e) =>
                                               {
                                                   UserChoice = Action.UpdateFromController;
                                                   _host.Close();
                                               };
            __btnKeepCurrent.Click += (s, e) =>
                                      {
                                          UserChoice = Action.KeepCurrent;
                                          _host.Close();
                                      };
            __btnRemoveSettings.Click += (s, e) =>
                                       {
                                           UserChoice = Action.RemoveSettings;
                                           _host.Close();
                                       };
        }

        public enum Action
        {
            UpdateFromController,
            KeepCurrent,
            RemoveSettings
        }

        public Action UserChoice { get; private set; }
        public string FileName { get; private set; }

        /// <summary>
        /// Dialog window that hosts this content; every choice button closes it.
        /// </summary>
        private Sid.Windows.Controls.TaskDialogWindow _host;
    }
}
