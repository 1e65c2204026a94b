/*
 * Window that shows the static EtherCAT catalog as a nested tree of vendors, their products and
 * each product's profiles. Each profile carries its receive and transmit PDO entry lists under the
 * names RxPDOs and TxPDOs.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATDisplayPDOInfoWindow.xaml
    /// </summary>
    public partial class EtherCATDisplayPDOInfoWindow : Window
    {
        public EtherCATDisplayPDOInfoWindow()
        {
            // The nested queries are deferred, so GetProducts and GetProfiles run only as bindings
            // enumerate them, and again on each enumeration. Each profile item repeats its vendor
            // and product, so a profile row can show them without walking up the tree.
            DataContext = from vendor in EtherCATStaticData.GetVendors().Select(vendor => new { vendor, vid = vendor.Id })
                          select new
                          {
                              vendor.vendor,
                              products = from product in EtherCATStaticData.GetProducts(vendor.vid)
                                         select new
                                         {
                                             product,
                                             profiles = from profile in EtherCATStaticData.GetProfiles(vendor.vid, product.Id)
                                                        select new
                                                        {
                                                            vendor.vendor,
                                                            product,
                                                            profile,
                                                            PDOs = new[]
                                                            {
                                                                new { Name = "RxPDOs", Entries = profile.RxPDOEntries },
                                                                new { Name = "TxPDOs", Entries = profile.TxPDOEntries }
                                                            }
                                                        }
                                         }
                          };

            InitializeComponent();
        }
    }
}
