/*
 * Collects error records from communications calls into one list and reports them as text or error
 * numbers. The list is created on first use and guarded by a separate lock object, so it can be
 * absent after Clear. Add appends through the MinoLinErrorList property. ErrorString formats a
 * snapshot of the list. ErrorNumber and ErrorNumbers read the error numbers from it. Each
 * MinoLinError marks a line or error number it was not given as -1, and ErrorString picks a format
 * from those markers.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.CommunicationsLibrary
{

    //Public Class  
    public class ErrorContext
    {

        // Methods  
        public void Add(MinoLinError error)
        {
            // Add goes through the MinoLinErrorList property, so the first Add creates the list.
            // The property takes the same lock again, which C# allows on the same thread.
            lock (this._lockMinoLinErrorList)
            {
                this.MinoLinErrorList.Add(error);
            }
        }

        public void Clear()
        {
            lock (this._lockMinoLinErrorList)
            {
                // Clear drops the list instead of emptying it. The next Add or property read
                // starts a new list, and any list reference handed out earlier keeps its old
                // entries.
                this._MinoLinErrorList = null;
            }
        }

        // Properties  
        private List<MinoLinError> _MinoLinErrorList;
        /// <summary>
        /// The lock needs its own object because the list field itself can be null.
        /// </summary>
        private object _lockMinoLinErrorList = new Object();

        /// <summary>
        /// Never returns null. It hands out the live list, not a copy, so callers that change it
        /// outside Add are not covered by the lock.
        /// </summary>
        public List<MinoLinError> MinoLinErrorList
        {
            get
            {
                lock (this._lockMinoLinErrorList)
                {
                    if (this._MinoLinErrorList == null)
                    {
                        this._MinoLinErrorList = new List<MinoLinError>();
                    }
                    return this._MinoLinErrorList;
                }
            }
        }

        public string ErrorString
        {
            get
            {
                List<MinoLinError> minoLinErrorList;
                lock (this._lockMinoLinErrorList)
                {
                    // A copy of the list is taken under the lock, and the copy is enumerated
                    // outside it.
                    minoLinErrorList = this._MinoLinErrorList == null ? null : new List<MinoLinError>(this._MinoLinErrorList);
                }

                // Returns an empty string when nothing has been added, or after Clear.
                if (minoLinErrorList == null || minoLinErrorList.Count == 0)
                {
                    return String.Empty;
                }
                var stringBuilder = new System.Text.StringBuilder();
                foreach (var error in minoLinErrorList)
                {
                    // Puts CRLF only between entries, so the text has no trailing line break.
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append("\r\n");
                    }
                    // The format is chosen by which fields are unset. With no command, only the
                    // text is written. With errorNumber -1, the command and text are written, so
                    // new MinoLinError("FINS", "timeout") takes this branch. With lineNumber -1,
                    // the error number is added. Otherwise the command, error number, line and
                    // text are all written.
                    if (error.command == null)
                    {
                        stringBuilder.Append(error.errorText);
                    }
                    else if (-1 == error.errorNumber)
                    {
                        stringBuilder.Append(String.Format(Properties.Resources.Err_0_1_, error.command, error.errorText));
                    }
                    else if (-1 == error.lineNumber)
                    {
                        stringBuilder.Append(String.Format(Properties.Resources.Err_0_ErrorNumber_1_ErrorMessage_2_, error.command, error.errorNumber, error.errorText));
                    }
                    else
                    {
                        stringBuilder.Append(String.Format(Properties.Resources.Err_0_ErrorNumber_1_Line_2_ErrorMessage_3_, error.command, error.errorNumber, error.lineNumber, error.errorText));
                    }
                }
                return stringBuilder.ToString();
            }
        }

        public int ErrorNumber
        {
            get
            {
                List<MinoLinError> minoLinErrorList;
                lock (this._lockMinoLinErrorList)
                {
                    minoLinErrorList = this._MinoLinErrorList;
                }

                if (minoLinErrorList == null || minoLinErrorList.Count == 0)
                {
                    return 0;
                }
                // Reports only the first recorded error. This can be -1 for errors built from text
                // alone, and is 0 when none are recorded.
                return minoLinErrorList[0].errorNumber;
            }
        }

        public int[] ErrorNumbers
        {
            get
            {
                List<MinoLinError> minoLinErrorList;
                lock (this._lockMinoLinErrorList)
                {
                    minoLinErrorList = this._MinoLinErrorList;
                }

                if (minoLinErrorList == null || minoLinErrorList.Count == 0)
                {
                    // Returns null, not an empty array, when there are no errors.
                    return null;
                }
                int errorCount = minoLinErrorList.Count;
                var errorNumbers = new int[errorCount];
                for (int errorIndex = 0; errorIndex < errorCount; errorIndex++)
                {
                    errorNumbers[errorIndex] = minoLinErrorList[errorIndex].errorNumber;
                }
                return errorNumbers;
            }
        }

        //Public Class  
        public class MinoLinError
        {

            // Constructors  
            private void Initialise(String command, int lineNumber, String includeProgramName, int includeProgramLine, int errorNumber, string errorText)
            {
                // Every constructor funnels through here. The value -1 stands for a line or error
                // number that was not supplied.
                this.command = command;
                this.errorNumber = errorNumber;
                this.errorText = errorText;
                this.lineNumber = lineNumber;
                this.includeProgramName = includeProgramName;
                this.includeProgramLine = includeProgramLine;
            }

            // Constructors  
            public MinoLinError(String command, int errorNumber, string errorText)
            {
                // Has no source line and no include program.
                Initialise(command, -1, null, -1, errorNumber, errorText);
            }

            public MinoLinError(String command, int lineNumber, int errorNumber, string errorText)
            {
                Initialise(command, lineNumber, null, -1, errorNumber, errorText);
            }

            public MinoLinError(String command, int lineNumber, String includeProgramName, int includeProgramLine, int errorNumber, string errorText)
            {
                Initialise(command, lineNumber, includeProgramName, includeProgramLine, errorNumber, errorText);
            }
            public MinoLinError(String errorSource, string errorText)
            {
                // Stores the source as the command, so ErrorString prints "source + text" with no
                // error number.
                Initialise(errorSource, -1, null, -1, -1, errorText);
            }
            public MinoLinError(string errorText)
            {
                // A null command makes ErrorString print the bare text.
                Initialise(null, -1, null, -1, -1, errorText);
            }

            // Properties  
            public String command { get; private set; }
            public String includeProgramName { get; private set; }
            public int includeProgramLine { get; private set; }
            public int lineNumber { get; private set; }
            public int errorNumber { get; private set; }
            public string errorText { get; private set; }
        }

    }

}
