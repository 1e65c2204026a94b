/*
 * A WPF control, hosted in a task dialog window, that asks the user to choose between changing the
 * project and modifying it, with the given controller and project available to its XAML bindings.
 * Each of the two buttons stores its choice in UserChoice, sets the parent window's DialogResult
 * to true and closes the window. The caller can then read UserChoice, and the
 * DontShowThisWarningAgain flag raises change notifications so bound views stay in step.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using CommunicationsLibrary = Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    public partial class ControllerTypeResolveAction : UserControl, INotifyPropertyChanged
    {
        public enum Action
        {
            ChangeProject,
            ModifyProject
        }

        private bool _dontShowThisWarningAgain;

        public bool DontShowThisWarningAgain
        {
            get { return _dontShowThisWarningAgain; }
            set
            {
                // Notifying only on a real change avoids needless binding updates.
                if (value != _dontShowThisWarningAgain)
                {
                    _dontShowThisWarningAgain = value;
                    NotifyPropertyChanged("DontShowThisWarningAgain");
                }
            }
        }

        public Controller Controller { get; private set; }
        public Project Project { get; private set; }
        public Action UserChoice { get; private set; }

        //This window's parent
        private readonly Sid.Windows.Controls.TaskDialogWindow _parentWindow = null;

        public ControllerTypeResolveAction(Sid.Windows.Controls.TaskDialogWindow parentWindow, Controller controller, Project project)
        {
            this.Controller = controller;
            this.Project = project;
            // DataContext is set to the control itself before InitializeComponent, so XAML
            // bindings resolve against Controller, Project and DontShowThisWarningAgain as soon as
            // they load.
            this.DataContext = this;
            InitializeComponent();
            // The parent window is stored here, and the button handlers below use it to close the
            // dialog.
            _parentWindow = parentWindow;
            this.__buttonChangeProject.Click += (sender, e) =>
            {
                // The choice is recorded before the window closes, so it is in place when the
                // dialog returns. If the window closes any other way, UserChoice keeps its default
                // of ChangeProject, so DialogResult tells the two cases apart.
                this.UserChoice = Action.ChangeProject;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
            this.__buttonModifyProject.Click += (sender, e) =>
            {
                this.UserChoice = Action.ModifyProject;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var element = sender as UIElement;
            if (element != null)
            {
                // A tooltip is built on demand and placed below the sender. With StaysOpen false
                // it closes once the user interacts elsewhere.
                var tooltip = new ToolTip();
                tooltip.Content = Jalvador.SharedLibrary.Properties.Localizable.StrYouCanReenableThisOptionFromSettingsPageLater;
                tooltip.PlacementTarget = element;
                tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                tooltip.IsOpen = true;
                tooltip.StaysOpen = false;
            }
        }
    }
}
