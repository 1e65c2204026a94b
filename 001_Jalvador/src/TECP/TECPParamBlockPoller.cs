/*
 * Keeps HMI controls in step with values on a TECP server by grouping the parameters each page
 * needs into numbered blocks and polling them on a background thread. SetControlsForPage splits a
 * TGD's entries into blocks of at most 16, defines each block on the server with ParamBlockP0 and
 * stores the list under the page number. StartPolling then launches Poll, which asks for full
 * block contents after a page change (P3) and only for changed values otherwise (P4). Each
 * returned value is marshalled to its control's thread and written to the bound property by
 * PollParamBlockEntry.SetControlProp. setCurrentPage switches pages while polling runs, and
 * m_shutDown and m_polling coordinate stopping.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

using Jalvador.HMI.Support;
using TGDParamBlockEntry = Jalvador.HMI.Support.TGD.TGDParamBlockEntry;
using ParamBlockType = Jalvador.HMI.Support.TGD.ParamBlockType;
using System.Drawing;

namespace Jalvador.TECP
{
    class TECPParamBlockPoller
    {
        /// <summary>
        /// The most entries one block holds; setupParamEntries opens a new block once the current
        /// one reaches this count.
        /// </summary>
        public const int MAX_PARAM_BLOCK_SIZE = 16;
        /// <summary>
        /// Poll interval in milliseconds for the placeholder block given to a page with no
        /// parameters.
        /// </summary>
        public const int DEFAULT_POLL_TIME = 500;

        private TECPClient m_Client;

        /// <summary>
        /// Written by StartPolling and StopPolling on the caller's thread and read by the poll
        /// loop; m_polling is true while Poll's loop runs.
        /// </summary>
        private volatile bool m_shutDown;
        private volatile bool m_polling;
        private bool m_Logging;

        /// <summary>
        /// One block as defined on the server: its number, type, interval, program context, its
        /// entries in server order, and the axes to request it for.
        /// </summary>
        internal class ParamBlockPollStructure
        {
            public ParamBlockPollStructure(uint z_BlockNo, int z_PollTime, ParamBlockType z_ParamBlockType,
                string z_ProgName, int z_ProcNo, SharedPollingData z_PollingData) 
            {
                m_BlockNo = z_BlockNo;
                m_PollTime = z_PollTime; 
                m_ParamBlockType = z_ParamBlockType;
                m_PollList = new List<PollParamBlockEntry>();
                m_AxesToPoll = new List<int>();
                // Axis blocks gather their axis numbers as entries are added, and dummy blocks
                // poll nothing. Every other type gets a single -1, so Poll's per-axis loop runs
                // exactly once for it.
                switch (z_ParamBlockType)
                {
                    case ParamBlockType.PB_AXIS:
                    case ParamBlockType.PB_DUMMY:
                        break;
                    default:
                        m_AxesToPoll.Add(-1);
                        break;
                }
                m_ProcNo = z_ProcNo;
                m_ProgName = z_ProgName;
                m_PollingData = z_PollingData;
            }
            public uint m_BlockNo;
            public int m_PollTime;
            public ParamBlockType m_ParamBlockType;
            public string m_ProgName;
            public int m_ProcNo;
            /// <summary>
            /// Result of defining the block with ParamBlockP0; Poll skips any block whose value is
            /// not NO_ERROR.
            /// </summary>
            public TECPErrorCode m_Error;
            public List<int> m_AxesToPoll;
            public List<PollParamBlockEntry> m_PollList;
            private SharedPollingData m_PollingData;
        }

        /// <summary>
        /// Block lists keyed by page number, replaced each time SetControlsForPage runs for that
        /// page.
        /// </summary>
        private Dictionary<int, List<ParamBlockPollStructure>> m_PollList;

        /// <summary>
        /// Maps each control to all the entries bound to it across pages, so
        /// EnableTextComponentPolling can reach them.
        /// </summary>
        private Dictionary<Control, List<PollParamBlockEntry>> m_ParamBlocksByControl;

        private int m_CurrentPageIdx;
        private int m_LastPageIdx;
        private UInt64 m_Timeout;
        private SharedPollingData m_PollingData;
        /// <summary>
        /// Never reset, so every block this poller defines gets its own number whatever the page.
        /// </summary>
        private uint m_NextBlockNumber;

        public TECPParamBlockPoller(TECPClient z_Client, SharedPollingData z_PollingData, 
            bool logging, UInt64 z_Timeout)
        {
            m_Client = z_Client;
            // The poller starts stopped; StartPolling launches the thread.
            m_shutDown = true;
            m_Logging = logging;
            m_PollList = new Dictionary<int, List<ParamBlockPollStructure>>();
            m_ParamBlocksByControl = new Dictionary<Control, List<PollParamBlockEntry>>();
            m_CurrentPageIdx = 0;
            m_Timeout = z_Timeout;
            m_PollingData = z_PollingData;
            // -1 matches no page, so the first pass treats the page as changed and asks for the
            // full state.
            m_LastPageIdx = -1;
        }

        private void setupParamEntries(List<TGDParamBlockEntry> z_ParamEntries, List<ParamBlockPollStructure> z_PollList,
            String z_ProgName, int z_ProcNo)
        {
            // pms is local, so each call begins a new block, and blocks from separate calls never
            // share entries.
            ParamBlockPollStructure pms = null;
            UInt32 paramNo = 0;

            foreach (TGDParamBlockEntry tgdpb in z_ParamEntries)
            {
                // A block opens on the first entry and after every 16, taking its poll time and
                // type from the entry that opens it. With 40 entries this gives blocks of 16, 16
                // and 8.
                if (pms == null || pms.m_PollList.Count == MAX_PARAM_BLOCK_SIZE)
                {
                    pms = new ParamBlockPollStructure(m_NextBlockNumber++, tgdpb.m_PollTime, tgdpb.m_Type, 
                        z_ProgName, z_ProcNo, m_PollingData);
                    z_PollList.Add(pms);
                }
                // An axis block can hold entries for several axes. Each distinct axis number is
                // recorded once, so Poll requests the block once per axis.
                if (tgdpb.m_Type == ParamBlockType.PB_AXIS && !pms.m_AxesToPoll.Contains(tgdpb.m_Number1))
                {
                    pms.m_AxesToPoll.Add(tgdpb.m_Number1);
                }

                // paramNo runs across all blocks of this call, so the first entry of the second
                // block gets 16, not 0.
                PollParamBlockEntry ppbe = new PollParamBlockEntry(tgdpb, paramNo++, m_PollingData);
                pms.m_PollList.Add(ppbe);

                List<PollParamBlockEntry> controlEntries = null;
                // Entries are appended, not replaced, so a control's list grows each time
                // SetControlsForPage covers it.
                if (m_ParamBlocksByControl.ContainsKey(tgdpb.m_Control))
                {
                    controlEntries = m_ParamBlocksByControl[tgdpb.m_Control];
                }
                else
                {
                    controlEntries = new List<PollParamBlockEntry>();
                    m_ParamBlocksByControl[tgdpb.m_Control] = controlEntries;
                }
                controlEntries.Add(ppbe);
            }
        }

        /*
         * establish param blocks for page..
         */
        public void SetControlsForPage(TGD z_TGD, int z_PageNo)
        {
            // Sections go in a fixed order: system, table, VR, axis, then program entries per
            // program name and process number. Block numbers follow that order.
            List<ParamBlockPollStructure> pollList = new List<ParamBlockPollStructure>();

            setupParamEntries(z_TGD.m_SystemParamEntries, pollList, null, -1);
            setupParamEntries(z_TGD.m_TableParamEntries, pollList, null, -1);
            setupParamEntries(z_TGD.m_VRParamEntries, pollList, null, -1);
            setupParamEntries(z_TGD.m_AxisParamEntries, pollList, null, -1);
            foreach (String lProgName in z_TGD.m_ProgParamEntries.Keys)
            {
                foreach (int lProcNo in z_TGD.m_ProgParamEntries[lProgName].Keys)
                {
                    setupParamEntries(z_TGD.m_ProgParamEntries[lProgName][lProcNo], pollList, lProgName, lProcNo);
                }
            }

            foreach (ParamBlockPollStructure lParamBlock in pollList)
            {
                System.Collections.ArrayList paramList = new System.Collections.ArrayList();

                // Name-addressed types send variable names and index-addressed types send numbers;
                // any other type sends an empty list.
                switch (lParamBlock.m_ParamBlockType)
                {
                    case ParamBlockType.PB_SYS:
                    case ParamBlockType.PB_AXIS:
                    case ParamBlockType.PB_PROG: // iterate over var names if we are defining system varibles or program or axis variables
                        foreach (PollParamBlockEntry lpbe in lParamBlock.m_PollList)
                        {
                            paramList.Add(lpbe.m_ParamBlockEntry.m_VarName);
                        }
                        break;

                    case ParamBlockType.PB_VR:
                    case ParamBlockType.PB_TABLE: // iterate over var indexes if we are defining vr or table variables
                        foreach (PollParamBlockEntry lpbe in lParamBlock.m_PollList)
                        {
                            paramList.Add(lpbe.m_ParamBlockEntry.m_Number1);
                        }
                        break;
                }

                // Defines the block on the server synchronously with the configured timeout. The
                // code returned is kept so that failed blocks are skipped when polling.
                lParamBlock.m_Error = m_Client.ParamBlockP0(lParamBlock.m_BlockNo, (uint)lParamBlock.m_ParamBlockType,
                    lParamBlock.m_ProgName, lParamBlock.m_ProcNo, paramList,
                    TECPClient.SyncMode.SYNC_TIMEOUT, m_Timeout);
                if (lParamBlock.m_Error != TECPErrorCode.NO_ERROR)
                {
                    JalvadorLogger.WriteLine("Error defining system param block" + lParamBlock.m_Error);
                }

                
            }

            // A page with no parameters still gets one dummy block, so Poll finds a list and paces
            // itself on its 500 ms interval instead of the 100 ms idle wait.
            if (pollList.Count == 0) // add a dummy block, if we are doing nothing else
            {
                pollList.Add(new ParamBlockPollStructure(0, DEFAULT_POLL_TIME, ParamBlockType.PB_DUMMY, "", -1, m_PollingData));
            }

            // Registers the page's blocks in the dictionary the poll thread reads.
            m_PollList[z_PageNo] = pollList;
        }

        /* do poll, call in seperate thread */
        public void Poll()
        {
            int pollcnt = 0;
            int sleepTime = 0;
            System.Collections.ArrayList blocklist = new System.Collections.ArrayList();

            m_polling = true;
            // Runs until StopPolling sets m_shutDown or the client reports it is no longer
            // connected.
            while (!m_shutDown && m_Client.m_connected)
            {
                // The page index is read once, so a pass works on one page even if setCurrentPage
                // changes it meanwhile.
                int ps_idx = m_CurrentPageIdx;
                bool pageChanged = m_LastPageIdx != ps_idx;

                if (m_Logging) JalvadorLogger.WriteLine("poll.. " + pollcnt.ToString());
                ++pollcnt;
                if (!m_PollList.ContainsKey(ps_idx))
                {
                    // A page without defined blocks is waited on in 100 ms steps until it is set
                    // up or the page changes.
                    Thread.Sleep(100);
                }
                else
                {

                    List<ParamBlockPollStructure> pollList = m_PollList[ps_idx];
                    m_LastPageIdx = ps_idx;

                    // The wait is the first block's interval less the time the previous pass took:
                    // with 500 ms and a 120 ms pass, it sleeps 380 ms.
                    int delay = pollList[0].m_PollTime - sleepTime;
                    if (delay > 0)
                    {
                        Thread.Sleep(delay);
                    }

                    DateTime startTime = DateTime.Now;

                    foreach (ParamBlockPollStructure pbp in pollList)
                    {
                        // Blocks whose ParamBlockP0 definition failed are never requested.
                        if (pbp.m_Error == TECPErrorCode.NO_ERROR)
                        {
                            foreach (int ai in pbp.m_AxesToPoll)
                            {
                                TECPErrorCode error = TECPErrorCode.NO_ERROR;

                                blocklist.Clear();
                                // pageChanged is fixed at the start of the pass, so every block on
                                // a newly shown page is fetched in full with P3. Later passes use
                                // P4 for changes only.
                                if (pageChanged) /* get complete initial state */
                                {
                                    error = m_Client.ParamBlockP3((int)pbp.m_BlockNo, ai, ref blocklist,
                                        TECPClient.SyncMode.SYNC_TIMEOUT, m_Timeout);
                                    if (error != TECPErrorCode.NO_ERROR)
                                    {
                                        // Request the complete state again on the next pass.
                                        m_LastPageIdx = -1;
                                    }
                                }
                                else /* P4 - update list, get changed values */
                                {
                                    error = m_Client.ParamBlockP4((int)pbp.m_BlockNo, ai, ref blocklist,
                                        TECPClient.SyncMode.SYNC_TIMEOUT, m_Timeout);
                                }


                                if (error == TECPErrorCode.NO_ERROR)
                                {
                                    foreach (TECPParamBlockValue bv in blocklist)
                                    {
                                        // Returned indexes are positions in this block's poll
                                        // list; any index outside the list is ignored.
                                        if (bv.m_Idx >= 0 && bv.m_Idx < pbp.m_PollList.Count)
                                        {
                                            PollParamBlockEntry ppb = pbp.m_PollList[bv.m_Idx];

                                            // Entries switched off through
                                            // EnableTextComponentPolling are not written to their
                                            // control.
                                            if (ppb.Enabled)
                                            {
                                                // In an axis block the same list is fetched once per
                                                // axis, so an axis entry is updated only from the
                                                // reply for its own axis.
                                                if (ppb.m_ParamBlockEntry.m_Type != ParamBlockType.PB_AXIS || ppb.m_ParamBlockEntry.m_Number1 == ai)
                                                {
                                                    try
                                                    {
                                                        // Control.Invoke runs the updater on the thread that
                                                        // owns the control and waits for it, so property
                                                        // writes happen off the poll thread. Exceptions are
                                                        // logged and polling carries on.
                                                        object retval = ppb.m_ParamBlockEntry.m_Control.Invoke(ppb.m_Updater, new object[] { bv.m_Data.m_Value });
                                                    }
                                                    catch (Exception)
                                                    {
                                                        JalvadorLogger.WriteLine("Exception reading update parameter" + ppb.m_ParamBlockEntry.m_VarName + " " + bv.m_Data.m_Value);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Records how long this pass took, to shorten the next wait.
                    sleepTime = (DateTime.Now - startTime).Milliseconds;
                }
            }
            // Clearing m_polling lets a waiting StopPolling return.
            m_polling = false;
        }

        public void setCurrentPage(int z_NewSelectedIdx)
        {
            m_CurrentPageIdx = z_NewSelectedIdx;
        }

        public void StartPolling(int z_NewSelectedIdx){
            // Nothing happens while already running or before any page is set up. m_LastPageIdx is
            // reset so the first pass fetches the full state.
            if (m_shutDown && m_PollList.Count > 0)
            {
                m_LastPageIdx = -1;
                m_CurrentPageIdx = z_NewSelectedIdx;
                JalvadorLogger.WriteLine("Polling Started");
                m_shutDown = false;
                // Poll sets m_polling to true itself once the thread runs.
                m_polling = false;                
                Thread t = new Thread(new ThreadStart(Poll));
                t.Start();
            }
        }

        public void StopPolling(bool wait)
        {
            JalvadorLogger.WriteLine("Polling Stoped");
            m_shutDown = true;
            // With wait true the caller blocks in 100 ms steps until the loop has exited. With
            // false it returns at once, and the loop ends after its current pass.
            while (m_polling && wait != false){
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, for a control that has no entries.
        /// </summary>
        public List<PollParamBlockEntry> getParamBlockEntriesForControl(Control z_Control)
        {
            if (!m_ParamBlocksByControl.ContainsKey(z_Control)) return null;

            return m_ParamBlocksByControl[z_Control];
        }

        public void EnableTextComponentPolling(Control z_Control, bool z_Disable)
        {
            List<PollParamBlockEntry> ppbl = getParamBlockEntriesForControl(z_Control);
            if(ppbl != null)
            {
                foreach(PollParamBlockEntry ppb in ppbl)
                {
                    // z_Disable is assigned as it is to Enabled, whose setter accepts false only
                    // for entries bound to a property in DISABLE_PROP_NAMES. So false stops
                    // updates to Text only, and true enables again.
                    ppb.Enabled = z_Disable;
                }
            }
        }
    }

    /// <summary>
    /// Binds one TGD parameter entry to a property of its control, found by reflection, and writes
    /// incoming values to it through m_Updater, the delegate Poll passes to Control.Invoke.
    /// </summary>
    class PollParamBlockEntry
    {
        /// <summary>
        /// Only entries whose property name matches one of these can be disabled.
        /// </summary>
        public static readonly string[] DISABLE_PROP_NAMES = {"Text"};

        public delegate object UpdateDelegate(object z_NewVal);

        public TGDParamBlockEntry m_ParamBlockEntry;
        public uint m_Idx;
        public PropertyInfo m_PropInfo;
        public UpdateDelegate m_Updater;

        private bool enabled;
        private bool m_DisableProp;
        private SharedPollingData m_PollingData;

        public PollParamBlockEntry(TGDParamBlockEntry z_ParamBlockEntry, uint z_idx, SharedPollingData z_PollingData)
        {
            enabled = true;
            m_DisableProp = false;
            m_ParamBlockEntry = z_ParamBlockEntry;
            m_Idx = z_idx;
            // Looked up by the property name stored in the entry. If none exists, m_PropInfo stays
            // null, a message is logged, and SetControlProp then does nothing.
            m_PropInfo = m_ParamBlockEntry.m_Control.GetType().GetProperty(m_ParamBlockEntry.m_Property);

            foreach (string lProp in DISABLE_PROP_NAMES)
            {
                if (lProp.CompareTo(m_ParamBlockEntry.m_Property) == 0)
                {
                    m_DisableProp = true; 
                    break;
                }
            }

            if (null == m_PropInfo)
            {
                JalvadorLogger.WriteLine("Property specified was not found int Type info!");
            }
            m_Updater = new UpdateDelegate(this.SetControlProp);
            m_PollingData = z_PollingData;
        }

        public bool Enabled
        {
            get { return enabled; }
            // Any request other than false on a disableable entry leaves it enabled.
            set
            {
                if (value == false && m_DisableProp)
                {
                    enabled = false;
                }
                else
                {
                    enabled = true;
                }
            }
        }

        /// <summary>
        /// Converts the polled value to the property's type and assigns it, always returning null;
        /// Poll runs it on the control's thread through Invoke.
        /// </summary>
        public object SetControlProp(object z_NewVal)
        {
            if (null != m_PropInfo)
            {
                try
                {
                    // The conversion is chosen by the property's TypeCode; types not listed here,
                    // such as Int64 or Single, are left unchanged.
                    switch (Type.GetTypeCode(m_PropInfo.PropertyType))
                    {
                        case TypeCode.Boolean:
                            m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, Convert.ToBoolean(z_NewVal), null);
                            break;

                        case TypeCode.Int32:
                            m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, Convert.ToInt32(z_NewVal), null);
                            break;

                        case TypeCode.Double:
                            m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, Convert.ToDouble(z_NewVal), null);
                            break;

                        case TypeCode.String:

                            TextBoxBase tb = m_ParamBlockEntry.m_Control as TextBoxBase;
                            // is the edit has the focus then attempt to stop the carret from moving horribly
                            if (tb != null && Win32.GetFocus() == tb.Handle)
                            {
                                // The caret position and selection are saved before the text is
                                // replaced and put back afterwards, so a value that arrives while
                                // the box has focus leaves the cursor where it was.
                                System.Drawing.Point caretPpos = new System.Drawing.Point();
                                Win32.GetCaretPos(out caretPpos);
                                int selStart = tb.SelectionStart;
                                int selLen = tb.SelectionLength;

                                // Strings are formatted with the shared culture, so a double 1.5
                                // becomes "1,5" under a culture whose decimal separator is a
                                // comma.
                                m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, Convert.ToString(z_NewVal, m_PollingData.m_Culture), null);

                                tb.Select(selStart, selLen);
                                Win32.SetCaretPos(caretPpos.X, caretPpos.Y);
                            }
                            else
                            {
                                m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, Convert.ToString(z_NewVal, m_PollingData.m_Culture), null);
                            }

                            break;

                        case TypeCode.Object:
                            if (m_PropInfo.PropertyType.IsEnum)
                            {
                                try
                                {
                                    // Enum names are matched case-sensitively. A FormatException
                                    // is logged here, and other failures fall to the outer
                                    // handler.
                                    m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, Enum.Parse(m_PropInfo.PropertyType, z_NewVal.ToString(), false), null);
                                }
                                catch (FormatException)
                                {
                                    JalvadorLogger.WriteLine("Unable to parse value {0} as type {1}", 
                                        m_PropInfo.PropertyType.Name, z_NewVal.ToString());
                                }                          
                            }
                            else if (m_PropInfo.PropertyType == typeof(System.Drawing.Color))
                            {
                                Color newColor = Utilities.ParseColor(z_NewVal);
                                m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, newColor, null);
                            }
                            else if (m_PropInfo.PropertyType == typeof(System.Drawing.Font))
                            {
                                // The font text is read with the shared vertical DPI; a null
                                // result leaves the current font in place.
                                Font newFont = Utilities.getFontFromString(z_NewVal.ToString(), m_PollingData.m_VerticalDpi);
                                if (newFont != null)
                                {
                                    m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, newFont, null);
                                }
                            }
                            else if (m_PropInfo.PropertyType == typeof(System.Drawing.Image))
                            {
                                // The path is the HMI directory joined directly to the value, with
                                // no separator added.
                                Bitmap newImg = new Bitmap(m_PollingData.m_HMIDir + z_NewVal.ToString());
                                if (newImg != null)
                                {
                                    // Copying into a new Bitmap and disposing the file-loaded one
                                    // releases the file, which GDI+ keeps open for as long as a
                                    // Bitmap loaded from it lives.
                                    Bitmap img = new Bitmap(newImg);
                                    newImg.Dispose();
                                    m_PropInfo.SetValue(m_ParamBlockEntry.m_Control, img, null);
                                }
                            }

                            break;

                        case TypeCode.DBNull:
                        default:
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any failure in conversion, file loading or the setter is logged with the
                    // type code and property name, and the control keeps its old value.
                    JalvadorLogger.WriteLine("Exception in SetControlProp "+Type.GetTypeCode(m_PropInfo.PropertyType)+" "+m_ParamBlockEntry.m_Property);
                }
            }

            return null;
        }
    }
}
