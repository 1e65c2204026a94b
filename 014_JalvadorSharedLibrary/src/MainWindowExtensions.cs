/*
 * Two shorter overloads of IMainWindow.RunTryCatchBlock that fill in the localized error string as
 * the title; the one-argument form also turns error reporting on.
 */
using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>The shorter forms of IMainWindow.RunTryCatchBlock: errors are reported, titled "Error".</summary>
    public static class MainWindowExtensions
    {
        public static bool RunTryCatchBlock(this IMainWindow mainWindow, Action op)
        {
            return mainWindow.RunTryCatchBlock(op, true, Properties.Localizable.StrError);
        }

        public static bool RunTryCatchBlock(this IMainWindow mainWindow, Action op, bool reportError)
        {
            return mainWindow.RunTryCatchBlock(op, reportError, Properties.Localizable.StrError);
        }
    }
}
