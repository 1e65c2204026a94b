/*
 * Base for I/O view models. It holds the controller and async helper, and rebuilds its lines
 * through InitLines whenever the controller raises IOLinesChanged. AsyncUpdate queues the
 * subclass's SyncUpdate on the helper.
 */
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.SystemVariable;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	public abstract class IOContext : NotifyPropertyChangedBase
	{
		public bool IsDescriptionVisibilityEnabled
		{
			get { return _isDescriptionVisibilityEnabled; }
			set
			{
				_isDescriptionVisibilityEnabled = value;
				NotifyPropertyChanged("IsDescriptionVisibilityEnabled");
			}
		}
		bool _isDescriptionVisibilityEnabled = false;
		public IController Controller
		{
			get { return _controller; }
			private set
			{
				if (_controller != value)
				{
					_controller = value;
					NotifyPropertyChanged("Controller");
				}
			}
		}
		IController _controller;
		public AsyncActionHelper AsyncHelper
		{
			get { return _asyncHelper; }
			private set
			{
				if (_asyncHelper != value)
				{
					_asyncHelper = value;
					NotifyPropertyChanged("AsyncHelper");
				}
			}
		}
		AsyncActionHelper _asyncHelper;
		public abstract void InitLines();
		protected abstract IEnumerable<IIOLine> GetLines();
		public abstract void SyncUpdate(ICommunicationsContext context);
		public abstract bool HasAnyLinesToDisplay { get; }
		/// <summary>
		/// controller must be non-null because the event is subscribed without a check. The
		/// constructor does not call InitLines, so lines stay unbuilt until IOLinesChanged fires or
		/// InitLines is called.
		/// </summary>
		public IOContext(IController controller, AsyncActionHelper asyncHelper )
		{
			Controller = controller;
			AsyncHelper = asyncHelper;

			controller.IOLinesChanged += 
				delegate
				{
					InitLines();
				};
		}
		public virtual void AsyncUpdate(bool fullUpdate)
		{
			AsyncHelper.AddAction(SyncUpdate, fullUpdate ? 0 : -1);
		}
	}
}
