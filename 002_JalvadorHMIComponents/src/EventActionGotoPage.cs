/*
 * Navigates to a named page and is stored as "GotoPage;name" text. ValidateCore asks the validator
 * whether the page exists and stores the answer in HasValidPageName, which IsValid returns. A new
 * action therefore reports invalid until it has been validated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
	public class EventActionGotoPage : EventActionBase
	{
		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			HasValidPageName = validator.HasPage( PageName );
		}

		public override bool IsValid
		{
			get { return _hasValidPageName; }
		}

		string _pageName;
		public string PageName
		{
			get { return _pageName; }
			set
			{
				if( _pageName != value )
				{
					_pageName = value;
					NotifyPropertyChanged( @"PageName" );
				}
			}
		}

		bool _hasValidPageName;
		public bool HasValidPageName
		{
			get { return _hasValidPageName; }
			set
			{
				if( _hasValidPageName != value )
				{
					_hasValidPageName = value;
					NotifyPropertyChanged( @"HasValidPageName" );
				}
			}
		}

		public static EventActionBase CreateFromTGDAction( string s )
		{
			if( string.IsNullOrEmpty( s )
			|| !s.StartsWith( @"GotoPage;", StringComparison.InvariantCultureIgnoreCase ) )
				return null;

			// 9 is the length of "GotoPage;", and the trimmed rest is the page name, so "GotoPage;
			// Main " gives "Main".
			return new EventActionGotoPage() { _pageName = s.Substring( 9 ).Trim() };
		}

		public override string TGDString
		{
			get { return string.Format( @"GotoPage;{0}", PageName ); }
		}

		public override string UIString
		{
			get { return string.Format( Localizable.StrGoTo_0_Page, PageName ); }
		}

		public override IEnumerable<MCSourceBase> MCSourceRefs { get { return Enumerable.Empty<MCSourceBase>(); } }
	}
}
