/*
 * Wraps a configured page name in a data item bound to a control. When the event fires, it passes
 * the item's current value to the ShowPageDelegate supplied by the caller. The item joins the
 * shared resolve list only if it needs resolution.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalvador.HMI.Controls;
using System.Globalization;

namespace Jalvador.HMI.Support
{
    public class GotoPageEventHandler
    {
        TGDDataItem<string> m_Page;
        ShowPageDelegate m_ShowTab;

        public GotoPageEventHandler(string z_Page, Control z_Control, ref List<ITGDResolvable> z_ResolveList, ShowPageDelegate z_ShowTab, CultureInfo z_CultureInfo)
        {
            m_Page = new TGDDataItem<string>(z_Page, z_Control, z_CultureInfo);
            m_ShowTab = z_ShowTab;

            if (m_Page.RequiresResolution)
            {
                z_ResolveList.Add(m_Page);
            }
        }

        public void handleEvent(object sender, EventArgs e)
        {
            JalvadorLogger.WriteLine("handling GotoPage event");
            m_ShowTab(m_Page.getVal());
        }

    }
}
