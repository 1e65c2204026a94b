/*
 * Holds a free-form command stored as "Exec;command" text, whose validity is decided by the
 * validator. ValidateCore asks the validator only when Command differs from the last string it
 * validated. It then publishes the cached answer through HasValidCommand, which IsValid returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
	public class EventActionExecCommand : EventActionBase
	{
		string _command = string.Empty;
		string _lastValidatedCommand;
		bool _lastCommandValid;

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			// Skips the validator when the command is unchanged; the cache starts as null, so an
			// empty Command is still checked on the first validation.
			if( Command != _lastValidatedCommand )
			{
				_lastCommandValid = validator.IsCommandValid( Command );
				_lastValidatedCommand = Command;
			}

			HasValidCommand = _lastCommandValid;
		}

		public override bool IsValid
		{
			// Stays false until ValidateCore has run with a command the validator accepted.
			get { return _hasValidCommand; }
		}

		public string Command
		{
			get { return _command; }
			set
			{
				if( _command != value )
				{
					_command = value;
					NotifyPropertyChanged( @"Command" );
				}
			}
		}

		bool _hasValidCommand;
		public bool HasValidCommand
		{
			get { return _hasValidCommand; }
			set
			{
				if( _hasValidCommand != value )
				{
					_hasValidCommand = value;
					NotifyPropertyChanged( @"HasValidCommand" );
				}
			}
		}

		public static EventActionBase CreateFromTGDAction( string s )
		{
			if( string.IsNullOrEmpty( s )
			|| !s.StartsWith( @"Exec;", StringComparison.InvariantCultureIgnoreCase ) )
				return null;

			// Keeps everything after the five-character prefix, trimmed, with no further parsing,
			// so any "Exec;" text is accepted here.
			return new EventActionExecCommand() { _command = s.Substring( 5 ).Trim() };
		}

		public override string TGDString
		{
			get { return string.Format( @"Exec;{0}", Command ); }
		}

		public override string UIString
		{
			get { return string.Format( Localizable.StrExecute_0_, Command ); }
		}

		public override IEnumerable<MCSourceBase> MCSourceRefs { get { return Enumerable.Empty<MCSourceBase>(); } }
	}
}
