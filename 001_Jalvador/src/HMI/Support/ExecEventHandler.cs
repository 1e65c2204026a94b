/*
 * Wraps a configured command string in a data item bound to a control. When the UI event fires, it
 * sends the string's current value to the controller through the TECP client. If the string needs
 * resolution, it is queued on the shared resolve list for later resolution. Execution runs in
 * SYNC_TIMEOUT mode, and a failure is only logged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvador.TECP;
using Jalvador.HMI.Controls;
using System.Globalization;

namespace Jalvador.HMI.Support
{
    public class ExecEventHandler
    {
        TGDDataItem<string> m_ExecString;
        TECPClient m_Client;
        ulong m_Timeout;

        public ExecEventHandler(string z_ExecString, Control z_Control, ref List<ITGDResolvable> z_ResolveList, TECPClient z_TECPClient, ulong z_Timeout, CultureInfo z_CultureInfo)
        {
            m_ExecString = new TGDDataItem<string>(z_ExecString, z_Control, z_CultureInfo);

            m_Client = z_TECPClient;
            m_Timeout = z_Timeout;

            if (m_ExecString.RequiresResolution)
            {
                z_ResolveList.Add(m_ExecString);
            }
        }

        public void handleEvent(object sender, EventArgs e)
        {

            JalvadorLogger.WriteLine("handling Exec event {0}", m_ExecString.getVal());

            System.Collections.ArrayList returnValues = new System.Collections.ArrayList();
            TECPErrorCode execErr = TECPErrorCode.NO_ERROR;
            string toExec = m_ExecString.getVal();
            // m_Timeout is the limit for the synchronous call. A non-success code is written to
            // the log and never thrown to the event source.
            execErr = m_Client.Execute(toExec, ref returnValues, TECPClient.SyncMode.SYNC_TIMEOUT, m_Timeout);
            if (execErr != TECPErrorCode.NO_ERROR)
            {
                JalvadorLogger.WriteLine("Error {0} occurred while attempting to execute {1}", execErr, toExec);
            }
        }
    }
}
