/*
 * Plain holder for an HMI directory, a vertical DPI and a culture.
 */
using System.Globalization;

namespace Jalvador.HMI.Support {
   public class SharedPollingData {
      public string      m_HMIDir;
      public float       m_VerticalDpi;
      public CultureInfo m_Culture;
   }

}
