using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The diagram of a module and the devices fitted to it: the root is the module's own
    /// diagram view model, whose children follow the module's devices.
    /// </summary>
    public class DiagramViewModel<TView> : ViewModelWithPeriodicUpdate<TView>, IDiagramViewModel
        where TView : FrameworkElement, IDiagramView, new()
    {
        private bool _useBigImages;

        public DiagramViewModel(IModuleControl module)
            : base(() => new TView())
        {
            Root = module.CreateDiagramViewModel(this);
        }

        public IDiagramModuleViewModel Root { get; private set; }

        public bool UseBigImages
        {
            get { return _useBigImages; }
            set
            {
                if (_useBigImages != value)
                {
                    _useBigImages = value;
                    NotifyPropertyChanged();
                    RaiseModelChanged();
                }
            }
        }

        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            var root = Root as IPeriodicUpdate;
            if (root != null)
                root.SyncUpdate(fullUpdate, context);
        }
    }
}
