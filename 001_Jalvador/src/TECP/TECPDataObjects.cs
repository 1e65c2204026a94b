/*
 * Models command parameters before they are encoded. A DataItem holds one or more allowed data
 * formats, optional list layouts and a string value. A ListFormat holds the child DataItems of a
 * list or array, which can be repeated from a set of templates. The copy constructors of the two
 * types call each other, so copying one item duplicates its whole tree. FileData groups the file
 * names and streams used when reading and writing files.
 */
using System;
using System.IO;

namespace Jalvador.TECP {
    public class DataItem {
        public DataFormat[] m_DataFormatOptions;
        public ListFormat[] m_ListFormatOptions;
        public String m_Name;
        int m_SelectedDataFormatIdx;
        public int m_SelectedListFormatIdx;
        String m_Value;
        public int m_ArraySecondDim;

        // possible list item
        public DataItem(String z_Name, ListFormat[] z_ListItems, params DataFormat[] z_DataFormats) {
            m_DataFormatOptions = z_DataFormats;
            m_ListFormatOptions = z_ListItems;
            m_Name = z_Name;
            // Selects the first format option. The list layout index keeps its default of 0.
            m_SelectedDataFormatIdx = 0;
            m_ArraySecondDim = 0;
        }

        public DataItem(String z_Name, params ListFormat[] z_ListItems) {
            m_DataFormatOptions = new DataFormat[1];
            // A second dimension of -1 marks a variable-length array, sent as a list (count, then
            // items); any other value gives a fixed array.
            m_DataFormatOptions[0] = z_ListItems[0].m_ArrayDim2 == -1 ? DataFormat.DF_LIST : DataFormat.DF_ARRAY;
            m_ListFormatOptions = z_ListItems;
            m_Name = z_Name;
            m_ArraySecondDim = 0;
        }

        public DataItem(String z_Name, params DataFormat[] z_DataFormat) {
            m_DataFormatOptions = z_DataFormat;
            m_ListFormatOptions = null;
            m_Name = z_Name;
            m_ArraySecondDim = 0;
        }

        public DataItem(String z_Name, int z_ArraySecondDim, params DataFormat[] z_DataFormat)
        {
            m_DataFormatOptions = z_DataFormat;
            m_ListFormatOptions = null;
            m_Name = z_Name;
            m_ArraySecondDim = z_ArraySecondDim;
        }

        public DataItem(DataItem z_DataItem) {
            m_DataFormatOptions = new DataFormat[z_DataItem.m_DataFormatOptions.Length];
            for (int a = 0; a < m_DataFormatOptions.Length; a++) {
                m_DataFormatOptions[a] = z_DataItem.m_DataFormatOptions[a];
            }

            // Each ListFormat is copied through its copy constructor, which copies its DataItems
            // in turn, so the list tree is duplicated rather than shared. A null list stays null.
            m_ListFormatOptions = z_DataItem.m_ListFormatOptions != null ? new ListFormat[z_DataItem.m_ListFormatOptions.Length] : null;
            if (m_ListFormatOptions != null) {
                for (int a = 0; a < m_ListFormatOptions.Length; a++) {
                    m_ListFormatOptions[a] = new ListFormat(z_DataItem.m_ListFormatOptions[a]);
                }
            }

            m_Name = z_DataItem.m_Name;
            m_SelectedDataFormatIdx = z_DataItem.m_SelectedDataFormatIdx;
            m_SelectedListFormatIdx = z_DataItem.m_SelectedListFormatIdx;
            m_Value = z_DataItem.m_Value;
            m_ArraySecondDim = z_DataItem.m_ArraySecondDim;
        }

        public ListFormat SelectedListItems {
            get {
                return m_ListFormatOptions[m_SelectedListFormatIdx];
            }
        }

        public DataFormat SelectedDataFormat {
            get {
                return m_DataFormatOptions[m_SelectedDataFormatIdx];
            }
            set {
                // Selects the first option equal to value. A value that is not among the options
                // leaves the selection unchanged.
                for (int a = 0; a < m_DataFormatOptions.Length; a++) {
                    if (m_DataFormatOptions[a] == value) {
                        m_SelectedDataFormatIdx = a;
                        break;
                    }
                }
            }
        }

        public String Value {
            get {
                // See if we are a 'null' list
                if (SelectedDataFormat == DataFormat.DF_LIST) {
                    // For a list, the value is the number of leading items in the selected layout
                    // whose value is non-null and non-empty. Counting stops at the first blank
                    // item, so the values "a", "b", "", "c" give "2".
                    int a = 0;
                    for(; a < m_ListFormatOptions[m_SelectedListFormatIdx].m_ListItems.Length 
                          && (m_ListFormatOptions[m_SelectedListFormatIdx].m_ListItems[a].m_Value != null
                                    && m_ListFormatOptions[m_SelectedListFormatIdx].m_ListItems[a].m_Value != "");
                          a++)   {
                    }
                    return a.ToString();
                }


                return m_Value;
            }
            set {
                m_Value = value;
            }
        }

        /// <summary>
        /// Fills test values from a running counter, looking only at the first format option, then
        /// recurses into the first list layout's items with the same counter. DF_RANGE uses two
        /// numbers: with count 5 it sets "5..6" and leaves count at 7. DF_NUMBER keeps its value
        /// but still uses up one number.
        /// </summary>
        public void setTestValue(ref int count) {
            DataFormat format = m_DataFormatOptions[0];
            switch (format) {
                case DataFormat.DF_STRLEN:
                    m_Value = count.ToString();
                    break;
                case DataFormat.DF_INT32:
                    m_Value = count.ToString();
                    break;
                case DataFormat.DF_RANGE:
                    m_Value = String.Format("{0}..{1}", count, ++count);
                    break;
                case DataFormat.DF_NUMBER:
                    break;
            }
            count++;
            if (m_ListFormatOptions != null) {
                foreach (DataItem d in m_ListFormatOptions[0].m_ListItems) {
                    d.setTestValue(ref count);
                }
            }
        }
    }

    /// <summary>
    /// A list or array layout. m_ArrayDim1 is the number of template items and m_ArrayDim2 is the
    /// second dimension, where -1 marks a variable-length list.
    /// </summary>
    public class ListFormat {
        public const int MAX_LIST_LEN = 32;
        public DataItem[] m_ListItems;
        public int m_ListDataRepetition;
        public int m_ArrayDim2;
        public int m_ArrayDim1;
        public String m_Name;

        /// <summary>
        /// Leaves m_ArrayDim2 at 0, so a DataItem built from this layout gets DF_ARRAY.
        /// </summary>
        public ListFormat(params DataItem[] z_ListItems) {
            m_ListItems = z_ListItems;
            m_ListDataRepetition = 0;
        }

        public ListFormat(ListFormat z_ListFormat) {
            m_ListDataRepetition = z_ListFormat.m_ListDataRepetition;
            m_ListItems = new DataItem[z_ListFormat.m_ListItems.Length];
            m_ArrayDim1 = z_ListFormat.m_ArrayDim1;
            m_ArrayDim2 = z_ListFormat.m_ArrayDim2;
            for (int a = 0; a < m_ListItems.Length; a++) {
                m_ListItems[a] = new DataItem(z_ListFormat.m_ListItems[a]);
            }
        }

        public ListFormat(string z_Name, int z_RepetitionCount, int z_ArrayDim2, params DataItem[] z_ListItems) {
            m_ListDataRepetition = z_RepetitionCount;
            m_Name = z_Name;
            m_ArrayDim2 = z_ArrayDim2;
            m_ArrayDim1 = z_ListItems.Length;

            // With zero repetition, the given items are used as they are, without copies.
            if (m_ListDataRepetition == 0) {
                m_ListItems = z_ListItems;
            }
            else {
                // Otherwise the items are copies that cycle through the templates. There are 32
                // (MAX_LIST_LEN) of them for a variable list, or templates times z_ArrayDim2 for a
                // fixed one, so templates A and B with dim2 3 give A B A B A B.
                m_ListItems = new DataItem[z_ArrayDim2 == -1 ? MAX_LIST_LEN : z_ListItems.Length * z_ArrayDim2];
                int j = 0;
                for (int i = 0; i < m_ListItems.Length; i++) {
                    m_ListItems[i] = new DataItem(z_ListItems[j]);
                    if (++j == z_ListItems.Length)
                        j = 0;
                }
            }
        }
    }

    public class FileData {
        public String m_WriteFilename;
        public FileStream m_WriteFileStream;
        public String m_ReadFilename;
        public FileStream m_ReadFileStream;
        public bool m_FileCRCEqual;

        public FileData() {
        }
    }
}
