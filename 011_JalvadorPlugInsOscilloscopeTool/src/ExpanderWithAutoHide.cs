/*
 * Provides an expander that can collapse and expand itself from mouse movement over its header.
 * While AutoHide is on, entering the header expands it after a short delay and leaving collapses
 * it after a longer one. Two dispatcher timers hold these pending changes, and starting either one
 * stops the other, so only the latest mouse move takes effect. A context menu on the header
 * suspends both timers while it is open. Template buttons toggle the auto-hide mode and the
 * expansion, and any template part that is missing simply leaves its behaviour off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool {        
    [TemplatePart(Name = "PART_BtnExpandCollapse", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BtnAutoHide", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Header", Type = typeof(FrameworkElement))]
    public class ExpanderWithAutoHide : Expander {
        private static Type _myType = typeof(ExpanderWithAutoHide);

        /// <summary>
        /// Each timer fires once, because its Tick handler sets IsExpanded and then stops the
        /// timer.
        /// </summary>
        DispatcherTimer _timerAutoShow = new DispatcherTimer(), _timerAutoHide = new DispatcherTimer();

        public static readonly DependencyProperty HeaderTitleProperty = DependencyProperty.Register("HeaderTitle", typeof(object), _myType);
        public static readonly DependencyProperty CollapsedContentProperty = DependencyProperty.Register("CollapsedContent", typeof(object), _myType);
        /// <summary>
        /// The property binds two-way by default, so a binding on AutoHide receives the toggles
        /// made by the auto-hide button.
        /// </summary>
        public static readonly DependencyProperty AutoHideProperty = DependencyProperty.Register("AutoHide", typeof(bool), _myType, new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public object HeaderTitle { get { return GetValue(HeaderTitleProperty); } set { SetValue(HeaderTitleProperty, value); } }
        public object CollapsedContent { get { return GetValue(CollapsedContentProperty); } set { SetValue(CollapsedContentProperty, value); } }
        public bool AutoHide { get { return (bool)GetValue(AutoHideProperty); } set { SetValue(AutoHideProperty, value); } }

        Button _btnExpandCollapse;
        FrameworkElement _feHeader;

        static ExpanderWithAutoHide() {
            // This makes the control look up its default template under its own type key instead
            // of Expander's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
        }

        public ExpanderWithAutoHide() {
            _timerAutoShow.Tick += (o, e) => {
                IsExpanded = true;
                _timerAutoShow.Stop();
            };
            // A pass over the header shorter than 0.2 s never expands it: the leave event stops
            // the show timer and starts the 0.5 s hide timer instead.
            _timerAutoShow.Interval = TimeSpan.FromSeconds(.2);

            _timerAutoHide.Tick += (o, e) => {
                IsExpanded = false;
                _timerAutoHide.Stop();
            };
            _timerAutoHide.Interval = TimeSpan.FromSeconds(.5);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            //Get the Part_BtnAutoHide instance
            Button btn = (GetTemplateChild("PART_BtnAutoHide") as Button);
            if (btn != null) btn.Click += new RoutedEventHandler(AutoHide_Click);

            //Get Part_BtnExpandCollapse instance
            _btnExpandCollapse = (GetTemplateChild("PART_BtnExpandCollapse") as Button);
            if (_btnExpandCollapse != null) _btnExpandCollapse.Click += new RoutedEventHandler(ExpandCollapse_Click);

            //Get the Part_Header
            _feHeader = (GetTemplateChild("PART_Header") as FrameworkElement);
            if (_feHeader != null) {
                _feHeader.MouseLeave += (o, e) => {
                    if (AutoHide) StartDelayedAutoHide();
                };

                _feHeader.MouseEnter += (o, e) => {
                    if (AutoHide) StartDelayedAutoShow();
                };

                _feHeader.ContextMenuOpening += (o, e) => {
                    // Both timers stop, so the expanded state stays as it is while the menu is
                    // open.
                    if (AutoHide) Dispatcher.BeginInvoke((Action)StopDelayedAutoShowOrHide);
                };

                _feHeader.ContextMenuClosing += (o, e) => {
                    // The hide countdown restarts only if the pointer has left the header;
                    // otherwise the next MouseLeave starts it.
                    if (AutoHide && !UIExtensions.IsMousePointerOver(_feHeader)) Dispatcher.BeginInvoke((Action)StartDelayedAutoHide);
                };
            }
        }

        //Related to Auto Hide
        void StartDelayedAutoShow() {
            _timerAutoHide.Stop();
            _timerAutoShow.Start();
        }

        void StartDelayedAutoHide() {
            _timerAutoShow.Stop();
            _timerAutoHide.Start();
        }

        void StopDelayedAutoShowOrHide() {
            _timerAutoShow.Stop();
            _timerAutoHide.Stop();
        }

        void AutoHide_Click(object sender, RoutedEventArgs e) {
            AutoHide = !AutoHide;
            // Turning auto-hide on collapses the panel at once, while turning it off keeps the
            // current state.
            if (AutoHide) IsExpanded = false;
        }

        void ExpandCollapse_Click(object sender, RoutedEventArgs e) {
            IsExpanded = !IsExpanded;
            // Any pending timer is cancelled so that it cannot undo the manual toggle a moment
            // later.
            if (AutoHide) StopDelayedAutoShowOrHide();
        }
    }
}
