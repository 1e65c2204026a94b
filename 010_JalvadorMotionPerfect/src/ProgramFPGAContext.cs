/*
 * Holds the shared state of the FPGA programming wizard: the controller, its connection and
 * reconnect helper, the image choice and the programming outcome. The connection objects are plain
 * properties with no change notification. HasReconnected, FPGAProgramError, SelectedImage and
 * Versions raise property-changed events. Success is never stored on its own; FPGAProgrammed is
 * derived from whether an error string is present.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    public class ProgramFPGAContext : NotifyPropertyChangedBase
    {
        #region Data Members

    	private MainWindow _mw;
		private ControllerConnection _connection;
		private Controller _controller;

		private ReconnectHelper _rh;
		private bool _hasReconnected;
		
		private string _FPGAProgramError;
	
        private FPGA_PROGRAM.FPGAImage_t _selectedImage;
		private IEnumerable<FPGA_PROGRAM.FPGAImage_t> _versions;
		
		#endregion
		
		#region Public Members
		
		//Main Window
		public MainWindow MainWindow
		{
				get { return _mw;}
				set {_mw = value;}
		}
		#region Connection
		public ControllerConnection Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}
		
		public Controller Controller
		{
			get { return _controller; }
			set { _controller = value; }
		}
		
		public ReconnectHelper ReconnectHelper
		{
			get { return _rh; }
			set { _rh = value; }
		}
		
		public bool HasReconnected {
			get { return _hasReconnected; }
			set {
				if(value != _hasReconnected){
					_hasReconnected = value;
					NotifyPropertyChanged("HasReconnected");
				}
			}
		}
		#endregion
		public bool FPGAProgrammed
		{
			get
			{
				// A null or empty error counts as programmed, so a fresh context reports true
				// before any programming has run.
				return string.IsNullOrEmpty(_FPGAProgramError);
			}
		}
		
		public string FPGAProgramError
		{
			get
			{
				return _FPGAProgramError;
			}
			
			set
			{
				if (_FPGAProgramError != value)
				{
					_FPGAProgramError = value;
					NotifyPropertyChanged("FPGAProgramError");
					// FPGAProgrammed has no setter of its own, so this setter raises its change
					// event as well.
					NotifyPropertyChanged("FPGAProgrammed");
				}
			}
		}
		
		public FPGA_PROGRAM.FPGAImage_t SelectedImage {
			get { return _selectedImage; }
			set {
				if (_selectedImage != value)
				{
					_selectedImage = value;
					NotifyPropertyChanged("SelectedImage");
				}
			}
		}
	
		public IEnumerable<FPGA_PROGRAM.FPGAImage_t> Versions
		{
			get { return _versions; }
			set { 
				// Unlike the other notifying setters, this raises Versions on every assignment,
				// even when the same sequence is assigned again.
				_versions = value;
				NotifyPropertyChanged("Versions");
			}
		}
	

        #endregion
    }
}
