/*
 * Filters a command's signature variants as the user types its arguments, and shows the variants
 * that still match. CommandData supplies the full variant list and resets the filter state.
 * SelectItemFiltering is then called with the parsed argument spans of the current text. Between
 * calls it keeps the previous argument count, the text of the last argument and the last filtered
 * list. More arguments narrow the previous result, while fewer start again from all variants. Only
 * an argument that begins with a digit, placed at a numeric template parameter, takes part in the
 * matching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Jalvador.MotionPerfect.Editor.BASIC.Parser_BAS;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
  public partial class CommandTemplateList : ItemsControl
  {
    #region DependencyProperties
    public static readonly DependencyProperty EmptyContentProperty =
      DependencyProperty.Register( "EmptyContent", typeof( Object ), typeof( CommandTemplateList ), new FrameworkPropertyMetadata() );

    public static readonly DependencyProperty SelectedParameterIndexProperty =
      DependencyProperty.Register( "SelectedParameterIndex", typeof( Int32 ), typeof( CommandTemplateList ), new FrameworkPropertyMetadata( -1 ) );
    #endregion

    private string _lastParameter = string.Empty;
    private int _parameterCountFilter;
    private IntellisenseItem _commandData;
    private ObservableCollection<IntellisenseItem.ParamList> currentList;

    public CommandTemplateList()
    {
      InitializeComponent();
    }

    public object EmptyContent
    {
      get { return GetValue( EmptyContentProperty ); }
      set { SetValue( EmptyContentProperty, value ); }
    }

    public IntellisenseItem CommandData
    {
      get { return _commandData; }
      set
      {
        // Setting new data clears every piece of filter state, so the next SelectItemFiltering
        // call filters from all variants. The value must not be null, since its Variants are read.
        _commandData = value;
        currentList = null;
        _parameterCountFilter = 0;
        _lastParameter = string.Empty;
        if( ItemsSource != _commandData.Variants )
          ItemsSource = _commandData.Variants;
      }
    }

    public int SelectedParameterIndex
    {
      get { return (int)GetValue( SelectedParameterIndexProperty ); }
      set { SetValue( SelectedParameterIndexProperty, value ); }
    }

    public void SelectItemFiltering( List<Span> parameters, string paramStr, int selectedParameterIndex )
    {
      int paramCount = parameters.Count;
      // The argument count is the same as last time. If the last argument's text is unchanged, or
      // it was edited to text that does not start with a digit, the filter result cannot differ.
      // In that case only the highlighted index is updated.
      if( paramCount == _parameterCountFilter )
      {
        string last = string.Empty;
        if( paramCount > 0 )
        {
          Span span = parameters[ paramCount - 1 ];
          last = paramStr.Substring( span._pos, span._length );
          if( string.CompareOrdinal( last, _lastParameter ) == 0 )
          {
            SelectedParameterIndex = selectedParameterIndex;
            return;
          }
          else if( _lastParameter.Length != 0 && last.Length != 0 && !Char.IsDigit( last[ 0 ] ) )
          {
            SelectedParameterIndex = selectedParameterIndex;
            _lastParameter = last;
            return;
          }
        }
        _lastParameter = last;
      }
      else
      {
        if( paramCount > 0 )
        {
          Span span = parameters[ paramCount - 1 ];
          _lastParameter = paramStr.Substring( span._pos, span._length );
        }
        else
        {
          _lastParameter = string.Empty;
        }
      }

      // More arguments than last time can only remove variants, so the previous result is
      // narrowed. Otherwise filtering restarts from all variants.
      IList<IntellisenseItem.ParamList> list = ( currentList != null && _parameterCountFilter < paramCount ) ? currentList : _commandData.Variants;

      ObservableCollection<IntellisenseItem.ParamList> newList = new ObservableCollection<IntellisenseItem.ParamList>();
      bool change;
      int index;
      foreach( var cmd in list )
      {
        if( paramCount <= cmd.MaxParamCount )
        {
          change = false;
          index = 0;
          foreach( var span in parameters )        // count is always lower or equal, see above
          {
            if( index < cmd.Params.Count )
            {
              var param = cmd.Params[ index ];
              if( param.IsNumber && span._length > 0 && Char.IsDigit( paramStr[ span._pos ] ) )
              {
                // The argument being typed only has to be a prefix of the template's number, so
                // typed "1" keeps a template "10". Earlier arguments must match in full, so "1"
                // there drops "10" through the length check.
                if( index == parameters.Count - 1 )
                {
                  if( string.CompareOrdinal( paramStr, span._pos, cmd.Text, cmd.Params[ index ].StartPos, span._length ) != 0 )
                  {
                    change = true;
                    break;
                  }
                }
                else if( param.Length != span._length || string.CompareOrdinal( paramStr, span._pos, cmd.Text, cmd.Params[ index ].StartPos, span._length ) != 0 )
                {
                  change = true;
                  break;
                }
              }

              index++;
            }
          }
          if( !change )
          {
            newList.Add( cmd );
          }
        }
      }

      _parameterCountFilter = paramCount;
      {
        var oldSource = Items;
        // Items are replaced only when the filtered result differs; the same result keeps the
        // current items.
        if( oldSource == null || !oldSource.Cast<object>().SequenceEqual( newList ) /* changed can't be used here as ItemsSource is changed indirect */ )
        {
          // Kept so that a later call with more arguments narrows from this result.
          currentList = newList;
          ItemsSource = null;
          SelectedParameterIndex = selectedParameterIndex;
          ItemsSource = newList;
        }
        else
          SelectedParameterIndex = selectedParameterIndex;
      }
    }
  }
}
