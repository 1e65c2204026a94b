/*
 * A shared progress display with visibility, indeterminate mode and percentage. It keeps a message
 * log and raises events for each logged message and for clearing the log.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public interface IProgressIndicator
    {
        /// <summary>
        /// The int returned here is the id that PopState takes back.
        /// </summary>
        int PushState();
        void PopState(int id);

        bool IsVisible { get; set; }
        bool IsIndeterminate { get; set; }
        double Percentage { get; set; }

        string[] MessageLog { get; }
        string LastMessage { get; }

        void LogMessage(string message);

        event Action<string> MessageLogged;

        void ClearLog();

        event Action LogCleared;
    }
}
