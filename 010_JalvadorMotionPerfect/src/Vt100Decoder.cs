using System;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// What the VT100 decoder does to a terminal screen. Lines and columns are zero-based.
	/// </summary>
	public interface IVt100Target
	{
		/// <summary>Writes a character at the caret and moves it one column right.</summary>
		void Print(char c);
		void CarriageReturn();
		/// <summary>Moves the caret one line down, adding a line at the end of the text.</summary>
		void LineFeed();
		void Backspace();
		/// <summary>Moves the caret by lines and columns (ESC[nA/B/C/D).</summary>
		void MoveCaret(int lines, int columns);
		/// <summary>Puts the caret at a line and column of the screen (ESC[r;cH).</summary>
		void SetCaret(int line, int column);
		/// <summary>0: from the caret to the end, 1: from the start to the caret, 2: all (ESC[nJ).</summary>
		void EraseDisplay(int mode);
		/// <summary>0: from the caret to the end of line, 1: from its start to the caret, 2: the whole line (ESC[nK).</summary>
		void EraseLine(int mode);
	}

	/// <summary>
	/// Splits the characters received from the controller's terminal channel into text and the
	/// VT100 control sequences the terminal shows: cursor moves (ESC[nA, B, C, D, ESC[r;cH,
	/// ESC[r;cf), erase (ESC[nJ, ESC[nK), CR, LF and backspace. Other sequences and control
	/// characters are dropped. A sequence cut between two calls is completed by the next one.
	/// </summary>
	public class Vt100Decoder
	{
		private const char ESC = (char)0x1b;

		private enum State { Text, Escape, Csi }

		private IVt100Target _target;
		private State _state = State.Text;
		private int[] _params = new int[8];
		private int _paramCount;
		private bool _paramStarted;

		public Vt100Decoder(IVt100Target target)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			_target = target;
		}

		public void Process(char[] data, int offset, int length)
		{
			for (int i = offset; i < offset + length; i++)
				Process(data[i]);
		}

		public void Process(char c)
		{
			switch (_state)
			{
			case State.Text:
				if (c == ESC)
					_state = State.Escape;
				else if (c == '\r')
					_target.CarriageReturn();
				else if (c == '\n')
					_target.LineFeed();
				else if (c == '\b')
					_target.Backspace();
				else if (c == '\t' || c >= ' ')
					_target.Print(c);
				break;

			case State.Escape:
				if (c == '[')
				{
					_state = State.Csi;
					_paramCount = 0;
					_paramStarted = false;
					Array.Clear(_params, 0, _params.Length);
				}
				else
					_state = State.Text;
				break;

			case State.Csi:
				if (c >= '0' && c <= '9')
				{
					if (_paramCount < _params.Length)
						_params[_paramCount] = _params[_paramCount] * 10 + (c - '0');
					_paramStarted = true;
				}
				else if (c == ';')
				{
					_paramCount++;
					_paramStarted = false;
				}
				else if (c >= '@' && c <= '~')
				{
					if (_paramStarted || _paramCount > 0)
						_paramCount++;
					Execute(c);
					_state = State.Text;
				}
				else if (c < ' ')
					_state = State.Text;
				break;
			}
		}

		/// <summary>Parameter n, or def when it was not given or is 0 where 0 means the default.</summary>
		private int Param(int n, int def)
		{
			if (n >= _paramCount || n >= _params.Length || _params[n] == 0)
				return def;
			return _params[n];
		}

		private void Execute(char final)
		{
			switch (final)
			{
			case 'A': _target.MoveCaret(-Param(0, 1), 0); break;
			case 'B': _target.MoveCaret(Param(0, 1), 0); break;
			case 'C': _target.MoveCaret(0, Param(0, 1)); break;
			case 'D': _target.MoveCaret(0, -Param(0, 1)); break;
			case 'H':
			case 'f': _target.SetCaret(Param(0, 1) - 1, Param(1, 1) - 1); break;
			case 'J': _target.EraseDisplay(_paramCount > 0 ? _params[0] : 0); break;
			case 'K': _target.EraseLine(_paramCount > 0 ? _params[0] : 0); break;
			}
		}
	}
}
