namespace Jalvador.MotionPerfect
{
using Jalvador.SharedLibrary;

/// <summary>
/// One row of the jog tool: an axis, its position and jog speed and the inputs that jog it.
/// Values set by the user are sent to the controller through the tool; values read back from the
/// controller are set without sending.
/// </summary>
public class JogAxisInfo : NotifyPropertyChangedBase
{
	private readonly JogAxesControl.MyTool _tool;
	private readonly IAxis _axis;
	private double _position;
	private double _speed;
	private int _forwardInput = -1;
	private int _reverseInput = -1;
	private bool _isJogging;
	private bool _fromController;

	internal JogAxisInfo(JogAxesControl.MyTool tool, IAxis axis)
	{
		_tool = tool;
		_axis = axis;
	}

	public IAxis Axis { get { return _axis; } }

	public double Position
	{
		get { return _position; }
		set { if (_position != value) { _position = value; NotifyPropertyChanged("Position"); } }
	}

	/// <summary>
	/// JOGSPEED of the axis; a change made by the user is written to the controller.
	/// </summary>
	public double Speed
	{
		get { return _speed; }
		set
		{
			if (_speed != value)
			{
				_speed = value;
				NotifyPropertyChanged("Speed");
				if (!_fromController) { _tool.SetJogSpeed(this, value); }
			}
		}
	}

	public int ForwardInput
	{
		get { return _forwardInput; }
		set { SetInput(value, true, true); }
	}

	public int ReverseInput
	{
		get { return _reverseInput; }
		set { SetInput(value, false, true); }
	}

	public bool IsJogging
	{
		get { return _isJogging; }
		set { if (_isJogging != value) { _isJogging = value; NotifyPropertyChanged("IsJogging"); } }
	}

	/// <summary>
	/// Sets the forward or reverse jog input; with <paramref name="send"/> the controller's FWD_JOG/REV_JOG is written too.
	/// </summary>
	internal void SetInput(int input, bool forward, bool send)
	{
		if (forward)
		{
			if (_forwardInput == input) { return; }
			_forwardInput = input;
			NotifyPropertyChanged("ForwardInput");
		}
		else
		{
			if (_reverseInput == input) { return; }
			_reverseInput = input;
			NotifyPropertyChanged("ReverseInput");
		}
		if (send) { _tool.SetJogInput(this, forward); }
	}

	/// <summary>
	/// Sets the speed as read from the controller, without writing it back.
	/// </summary>
	internal void SetSpeedFromController(double speed)
	{
		_fromController = true;
		try { Speed = speed; }
		finally { _fromController = false; }
	}
}
}
