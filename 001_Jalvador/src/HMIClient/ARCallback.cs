/*
 * Handles successful replies from the TECP client that carry an AR reason mask, turning each set
 * bit into a queued work item. SuccessCallback reads the mask from the first data item and a
 * ';'-separated argument string from the second. It builds one item per set bit, with the matching
 * form delegate and its arguments, and hands the whole batch to the work queue. The delegates run
 * later, when the queue's processing loop reaches the items, not inside the callback.
 */
using System;
using System.Collections.Generic;
using Jalvador.TECP;
using System.Windows.Forms;
using Jalvador.HMI.Support;


namespace Jalvador.HMIClient
{
    public class ARCallback : TECPClient.ITECPResponseCallback
    {
        public const Char AR_RESPONSE_SEPARATOR = ';';
        private FormStringUIntDelegate m_ReloadHMIDelegate;
        private FormStringUIntDelegate m_ReloadTGIDelegate;
        private FormStringUIntDelegate m_ReloadFirmDelegate;
        private FormStringDelegate m_SendTGIDelegate;
        private FormStringDelegate m_SetPageDelegate;
        private FormIntDelegate m_SetTimeoutDelegate;
        private HMIWorkQueueProcessor m_Queue;
        private List<IHMIWorkQueueItem> m_ItemsToAdd;
        
        public ARCallback(FormStringUIntDelegate z_ReloadHMIDelegate, FormStringUIntDelegate z_ReloadTGIDelegate, FormStringUIntDelegate z_ReloadFirmDelegate, FormStringDelegate z_SendTGIDelegate, FormStringDelegate z_SetPageDelegate, FormIntDelegate z_SetTimeoutDelegate, HMIWorkQueueProcessor z_Queue)
        {
            m_ReloadHMIDelegate = z_ReloadHMIDelegate;
            m_ReloadTGIDelegate = z_ReloadTGIDelegate;
            m_ReloadFirmDelegate = z_ReloadFirmDelegate;
            m_SendTGIDelegate = z_SendTGIDelegate;
            m_SetPageDelegate = z_SetPageDelegate;
            m_SetTimeoutDelegate = z_SetTimeoutDelegate;
            m_Queue = z_Queue;
            m_ItemsToAdd = new List<IHMIWorkQueueItem>();
        }

        public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
        {
            Byte dataType = (Byte)z_mesg.m_data[0].m_DataFormat;
            int iReason = (int)z_mesg.m_data[0].m_Value;

            JalvadorLogger.WriteLine("AsyncCallback {0}", iReason);

            // The list is reused across replies; scheduleWorkItems copies its entries into the
            // queue, so clearing it here does not affect items already scheduled.
            m_ItemsToAdd.Clear();

            // Bits are tested independently, so one reply can schedule several items. They are
            // queued in this order: firmware, HMI file, send TGI, new TGI, page, timeout. Each
            // branch re-splits the same string and reads its own fields.
            if ((iReason & TECPClient.AR_NEW_FIRMWARE) == TECPClient.AR_NEW_FIRMWARE)
            {
                String[] strs = ((String)z_mesg.m_data[1].m_Value).Split(AR_RESPONSE_SEPARATOR);
                // uint.Parse throws on a malformed size. Scheduling happens only at the end, so an
                // exception in any branch queues none of this reply's items.
                m_ItemsToAdd.Add(new StringIntParamHMIWorkQueueItem(m_ReloadFirmDelegate, strs[TECPClient.AR_DATA_IDX_NEW_FIRMWARE_FILENAME], uint.Parse(strs[TECPClient.AR_DATA_IDX_NEW_FIRMWARE_FILESIZE])));
            }
            if ((iReason & TECPClient.AR_NEW_HMI_FILE) == TECPClient.AR_NEW_HMI_FILE)
            {
                String[] strs = ((String)z_mesg.m_data[1].m_Value).Split(AR_RESPONSE_SEPARATOR);
                m_ItemsToAdd.Add(new StringIntParamHMIWorkQueueItem(m_ReloadHMIDelegate, strs[TECPClient.AR_DATA_IDX_NEW_HMI_FILENAME], uint.Parse(strs[TECPClient.AR_DATA_IDX_NEW_HMI_FILESIZE])));
            }
            if ((iReason & TECPClient.AR_SEND_TGI_FILE) == TECPClient.AR_SEND_TGI_FILE)
            {
                String[] strs = ((String)z_mesg.m_data[1].m_Value).Split(AR_RESPONSE_SEPARATOR);
                m_ItemsToAdd.Add(new StringParamHMIWorkQueueItem(m_SendTGIDelegate, strs[3]));
            }
            if ((iReason & TECPClient.AR_NEW_TGI_FILE) == TECPClient.AR_NEW_TGI_FILE)
            {
                String[] strs = ((String)z_mesg.m_data[1].m_Value).Split(AR_RESPONSE_SEPARATOR);
                m_ItemsToAdd.Add(new StringIntParamHMIWorkQueueItem(m_ReloadTGIDelegate, strs[3], uint.Parse(strs[4])));
            }
            if ((iReason & TECPClient.AR_SET_PAGE) == TECPClient.AR_SET_PAGE)
            {
                String[] strs = ((String)z_mesg.m_data[1].m_Value).Split(AR_RESPONSE_SEPARATOR);
                m_ItemsToAdd.Add(new StringParamHMIWorkQueueItem(m_SetPageDelegate, strs[TECPClient.AR_DATA_IDX_SET_PAGE]));
            }
            if ((iReason & TECPClient.AR_TIMEOUT_CHANGED) == TECPClient.AR_TIMEOUT_CHANGED)
            {
                String[] strs = ((String)z_mesg.m_data[1].m_Value).Split(AR_RESPONSE_SEPARATOR);
                UInt32 timeout = 0;
                // An unparsable timeout becomes 0 rather than failing the reply. A negative value
                // such as -1 wraps to 4294967295 when cast to UInt32 under the default unchecked
                // context.
                try
                {
                    timeout = (UInt32)(Int32.Parse(strs[TECPClient.AR_DATA_IDX_NEW_POLL_TIMEOUT]));
                }
                catch
                {
                }
                m_ItemsToAdd.Add(new IntParamHMIWorkQueueItem(m_SetTimeoutDelegate, timeout));
            }

            // One batch call, so the queue receives all items of this reply together and wakes
            // once.
            m_Queue.scheduleWorkItems(m_ItemsToAdd);
        }

        public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
        {
            throw new Exception("The method or operation is not implemented");
        }
    }
}
