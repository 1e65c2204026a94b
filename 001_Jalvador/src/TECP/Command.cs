/*
 * Describes a command as an id, a description, a version byte and an array of DataItem parameter
 * descriptions. The copy constructor deep-copies that array, so a copy can be given values without
 * changing the command it was copied from.
 */
using System;

namespace Jalvador.TECP {
    public class Command {
        public String m_Description; // Description of Command
        public String m_CmdId; //{ SCP,MCP... }
        public int m_NumDataItems;
        public DataItem[] m_DataItem;
        public byte m_Version; // used for command versioning

        public Command(Command z_Cmd) {
            m_Description = z_Cmd.m_Description;
            m_CmdId = z_Cmd.m_CmdId;
            m_NumDataItems = z_Cmd.m_NumDataItems;
            // Each DataItem is rebuilt through its own copy constructor instead of being shared
            // with the source.
            m_DataItem = new DataItem[z_Cmd.m_DataItem.Length];
            for (int i = 0; i < z_Cmd.m_DataItem.Length; i++) {
                m_DataItem[i] = new DataItem(z_Cmd.m_DataItem[i]);
            }
            m_Version = z_Cmd.m_Version;
        }

        public Command(String z_Description, String z_CmdId,
                               int z_NumDataItems,
                               DataFormat[] z_DataFormat,
                               params String[] z_DataLabels) {
            m_Description = z_Description;
            m_CmdId = z_CmdId;
            m_NumDataItems = z_NumDataItems;
            m_DataItem = new DataItem[z_DataFormat.Length];
            // Formats and labels are paired by position, so z_DataLabels needs at least as many
            // entries as z_DataFormat. Each item gets exactly one format option.
            for (int i = 0; i < z_DataFormat.Length; i++) {
                m_DataItem[i] = new DataItem(z_DataLabels[i], new DataFormat[] { z_DataFormat[i] });
            }
            m_Version = 1;
        }

        public Command(String z_Description, String z_CmdId,
                               int z_NumDataItems,
                               DataItem[] z_DataItem,
                               params String[] z_DataLabels) {

            m_Description = z_Description;
            m_CmdId = z_CmdId;
            m_NumDataItems = z_NumDataItems;
            m_DataItem = z_DataItem;
            m_Version = 1;
        }
    }
}
