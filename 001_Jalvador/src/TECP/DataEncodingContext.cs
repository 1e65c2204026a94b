/*
 * Pairs a DataItem array with a count that starts at zero and an upper bound. The one-argument
 * form uses the array length as the bound.
 */
namespace Jalvador.TECP {
    public class DataEncodingContext {
        public int m_Count;
        public int m_UpperBounds;
        public DataItem[] m_DataItem;

        public DataEncodingContext(DataItem[] z_DataItem, int z_UpperBounds) {
            m_Count = 0;
            m_UpperBounds = z_UpperBounds;
            m_DataItem = z_DataItem;
        }

        public DataEncodingContext(DataItem[] z_DataItem)
            : this(z_DataItem, z_DataItem.Length) {
        }
    }
}
