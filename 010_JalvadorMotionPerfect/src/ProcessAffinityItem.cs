/*
 * Observable process entry for the affinity picker, with a factory that builds the selectable list
 * of process numbers.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Represents a single process entry for process affinity
    /// </summary>
    public class ProcessAffinityItem : NotifyPropertyChangedBase
    {
        private int _processNum;
        public int ProcessNum
        {
            get { return _processNum; }
            set
            {
                if (_processNum != value)
                {
                    _processNum = value;
                    NotifyPropertyChanged("ProcessNum");
                }
            }
        }

        private string _friendlyName;
        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                if (_friendlyName != value)
                {
                    _friendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                }
            }
        }

        /// <summary>
        /// GenerateProcessList does not set IsUsed or ProgramName, so its entries start unused and
        /// with no program name.
        /// </summary>
        private bool _isUsed;
        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                if (_isUsed != value)
                {
                    _isUsed = value;
                    NotifyPropertyChanged("IsUsed");
                }
            }
        }

        private string _programName;
        public string ProgramName
        {
            get { return _programName; }
            set
            {
                if (_programName != value)
                {
                    _programName = value;
                    NotifyPropertyChanged("ProgramName");
                }
            }
        }

        /// <summary>
        /// Generates the process list.
        /// </summary>
        /// <param name="programConfig">The program config.</param>
        /// <returns></returns>
        public static ProcessAffinityItem[] GenerateProcessList(programsConfig_t programConfig, string processNoAutorunName)
        {
            // List order is the optional no-autorun entry as 0, then the Default entry as -1, then
            // numbered processes from FirstProcessIndex up to MaxProcesses - 1.
            List<ProcessAffinityItem> processList = new List<ProcessAffinityItem>();

            // 'No auto run' process
            if(processNoAutorunName != null)
                processList.Add(new ProcessAffinityItem() { ProcessNum = 0, FriendlyName = processNoAutorunName });

            // 'Default' process
            processList.Add(new ProcessAffinityItem() { ProcessNum = -1, FriendlyName = LocalResources.StringTable.StrDefault });

            // Normal processes
            for (int item = programConfig.FirstProcessIndex; item < programConfig.MaxProcesses; item++)
            {
                // Process 0 is skipped when the no-autorun entry already uses that number.
                // Example: FirstProcessIndex 0, MaxProcesses 3 and a name gives [0 named, -1, 1,
                // 2], while a null name gives [-1, 0, 1, 2].
                if(item != 0 || processNoAutorunName == null)
                    processList.Add(new ProcessAffinityItem() { ProcessNum = item, FriendlyName = item.ToString() });
            }

            return processList.ToArray();
        }
    }
}
