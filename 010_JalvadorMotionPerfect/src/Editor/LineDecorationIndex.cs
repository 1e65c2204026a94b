using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.MotionPerfect.LocalResources;
using System.Windows.Controls.Primitives;


namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Index for tools available
    /// Current  Breakpoints, Bookmarks, Error
    /// </summary>
    public enum LineDecorationIndex
    {
        /// <summary>Download Only - Breakpoint set</summary>
        Breakpoint = 0, 
        /// <summary>Download Only - Disabled Breakpoint</summary>
        BreakpointDisabled = 1, 
        /// <summary>Compiler Error</summary>
        CompileError = 2, 
        /// <summary>Runtime Error</summary>
        RuntimeError = 3, 
        /// <summary>A User set bookmark</summary>
        Bookmark = 4,
        /// <summary>Debug Only - Current Step</summary>
        DebugStep = 5,
        /// <summary>For internal use only</summary>
        All = 6
    };
}
