/*
 * A grid of decoded items plus its row and column fill cursor.
 */
namespace Jalvador.TECP
{
    public class DataDecodingContext
    {
        public TECPDataItem[][] m_data;
        public int m_dim1Count;
        public int m_dim2Count;
    }
}
