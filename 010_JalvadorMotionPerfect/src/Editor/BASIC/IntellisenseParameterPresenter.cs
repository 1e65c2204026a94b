/*
 * Shows one signature variant as text, with the parameter at ActiveIndex in bold. Three runs hold
 * the text before, inside and after that parameter. A new DataSource redraws with the current
 * ActiveIndex. A new ActiveIndex redraws only when the parameter to be bolded actually changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
  public class IntellisenseParameterPresenter : TextBlock
  {
    #region dependency properties

    public static readonly DependencyProperty DataSourceProperty =
      DependencyProperty.Register( "DataSource", typeof( IntellisenseItem.ParamList ), typeof( IntellisenseParameterPresenter ), new FrameworkPropertyMetadata( OnDataSourceChanged ) );

    public static readonly DependencyProperty ActiveIndexProperty =
      DependencyProperty.Register( "ActiveIndex", typeof( int ), typeof( IntellisenseParameterPresenter ), new FrameworkPropertyMetadata( OnActiveIndexChanged ) );

    #endregion

    private Run[] _inlines;
    private int _selected = -1;
    private IntellisenseItem.ParamList _params;

    public IntellisenseParameterPresenter()
    {
      // Run 1 is the bold middle run; runs 0 and 2 take the surrounding text.
      _inlines = new Run[ 3 ];
      for( int i = 0; i < _inlines.Length; i++ )
      {
        _inlines[ i ] = new Run();
      }
      _inlines[ 1 ].FontWeight = FontWeight.FromOpenTypeWeight( 700 );

      Inlines.AddRange( _inlines );
    }

    public IntellisenseItem.ParamList DataSource
    {
      get { return (IntellisenseItem.ParamList)GetValue( DataSourceProperty ); }
      set { SetValue( DataSourceProperty, value ); }
    }
    private static void OnDataSourceChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      IntellisenseParameterPresenter view = (IntellisenseParameterPresenter)d;
      IntellisenseItem.ParamList parms = e.NewValue as IntellisenseItem.ParamList;
      view.InitContent( parms );
    }

    public int ActiveIndex
    {
      get { return (int)GetValue( ActiveIndexProperty ); }
      set { SetValue( ActiveIndexProperty, value ); }
    }
    private static void OnActiveIndexChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
      IntellisenseParameterPresenter view = (IntellisenseParameterPresenter)d;
      int index = (int)e.NewValue;
      view.SetActiveIndex( index );
    }

    #region private methods

    private void InitContent( IntellisenseItem.ParamList parms )
    {
      _params = parms;
      HighlightIndex( ActiveIndex );
    }

    private void SetActiveIndex( int index )
    {
      if( _params == null || _params.Params.Count == 0 )
        return;

      // An index past the listed parameters but below MaxParamCount falls back to the last listed
      // parameter, so the extra arguments of a variable-length call keep it in bold. With 3 listed
      // parameters and a maximum of 8, index 5 bolds parameter 2. An index of 8 or more, or a
      // negative index, goes to HighlightIndex unchanged and shows plain text.
      if( index < _params.Params.Count || _params.MaxParamCount <= index )
      { // normal case
        if( _selected != index )
        {
          HighlightIndex( index );
          _selected = index;
        }
      }
      else
      { // barker case etc.
        if( _selected != _params.Params.Count - 1 )
        {
          HighlightIndex( _params.Params.Count - 1 );
          _selected = _params.Params.Count - 1;
        }
      }
    }

    private void HighlightIndex( int index )
    {
      // The text is split at the parameter's StartPos and at StartPos + Length. For "MOVE(a, b)",
      // with b at StartPos 8 and Length 1, this gives "MOVE(a, ", "b" and ")". An out-of-range
      // index leaves nothing bold.
      if( _params != null && index >= 0 && index < _params.Params.Count )
      {
        _inlines[ 0 ].Text = _params.Text.Substring( 0, _params.Params[ index ].StartPos );
        _inlines[ 1 ].Text = _params.Text.Substring( _params.Params[ index ].StartPos, _params.Params[ index ].Length );
        _inlines[ 2 ].Text = _params.Text.Substring( _params.Params[ index ].StartPos + _params.Params[ index ].Length );
      }
      else
      {
        _inlines[ 0 ].Text = string.Empty;
        _inlines[ 1 ].Text = string.Empty;
        _inlines[ 2 ].Text = _params != null ? _params.Text : string.Empty;
      }
    }
    #endregion
  }
}
