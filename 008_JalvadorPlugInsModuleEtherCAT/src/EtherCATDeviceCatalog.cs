/*
 * Loads EtherCAT vendor templates once, in the static constructor, from VendorsAndProducts.xml in
 * the drive data folder. A vendor with ID 0 becomes the fallback; every other vendor is keyed by
 * its ID, and a repeated ID overwrites the earlier entry. The axis and device lookups first try
 * the given vendor and fall back to the ID 0 vendor, returning null when neither yields a
 * template. VendorInfo maps product IDs to templates and keeps the three default templates chosen
 * by template ID.
 */
namespace Jalvador.PlugIns.ModuleEtherCAT {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Jalvador.SharedLibrary;

    internal class EtherCATDeviceCatalog {

        /// <summary>
        /// Stays null when the file has no vendor with ID 0. If several have ID 0, the last one
        /// read wins.
        /// </summary>
        private static VendorInfo _defaultInfo;

        private static Dictionary<uint, VendorInfo> _vendors;
        static EtherCATDeviceCatalog() {
            _vendors = new Dictionary<uint, VendorInfo>();
            Vendors_t vendors;
            VendorsAndProductsHelper.ReadFile(Path.Combine(ParameterRepository.FullXMLDataDriveDataFolder, "EtherCAT\\VendorsAndProducts.xml"), out vendors);
            // With no vendors read, the dictionary stays empty and the fallback stays null, so
            // every lookup returns null.
            if (vendors.Vendors != null && vendors.Vendors.Length > 0) {
                foreach (Vendor_t vendor in vendors.Vendors) {
                    uint vendorID = vendor.ID;
                    if (vendorID == 0) {
                        _defaultInfo = new VendorInfo(vendor);
                    } else {
                        _vendors[vendorID] = new VendorInfo(vendor);
                    }
                }
            }
        }

        /// <summary>
        /// A null or zero vendor ID, or one not in the file, goes straight to the fallback. For
        /// example, vendor 5 not listed yields the ID 0 vendor's DefaultAxis template. A known
        /// vendor without a DefaultAxis template also falls back.
        /// </summary>
        public static Template_t GetAxisInfo(uint? vendorID, uint? productID) {
            Template_t result = null;
            if (vendorID.HasValue) {
                uint vendorIDValue = vendorID.Value;
                if (vendorIDValue != 0 && _vendors.ContainsKey(vendorIDValue)) {
                    VendorInfo vendorInfo = _vendors[vendorIDValue];
                    if (vendorInfo != null) {
                        result = vendorInfo.TemplateDefaultAxis;
                    }
                }
            }
            if (result == null && _defaultInfo != null) {
                result = _defaultInfo.TemplateDefaultAxis;
            }
            return result;
        }

        public static Template_t GetDeviceInfo(uint? vendorID, uint? productID, bool isDrive) {
            Template_t result = null;
            if (vendorID.HasValue) {
                uint vendorIDValue = vendorID.Value;
                if (vendorIDValue != 0 && _vendors.ContainsKey(vendorIDValue)) {
                    VendorInfo vendorInfo = _vendors[vendorIDValue];
                    if (vendorInfo != null) {
                        result = vendorInfo.GetDeviceTemplate(productID, isDrive);
                    }
                }
            }
            if (result == null && _defaultInfo != null) {
                // Passing product 0 skips the product map, so the fallback vendor answers with its
                // default drive or device template.
                result = _defaultInfo.GetDeviceTemplate(0, isDrive);
            }
            return result;
        }

        public static Uri CreateFileUri(string path) {
            // A rooted path is used as given. A relative one such as "x.png" is combined with the
            // hardware images folder before the absolute Uri is built.
            var strPath = System.IO.Path.IsPathRooted(path) ? path : System.IO.Path.Combine(ParameterRepository.FullHardwareImagesFolder, path);
            return new Uri(strPath, UriKind.Absolute);
        }

        internal class VendorInfo {
            private Template_t[] _templates;

            private Dictionary<uint, Template_t> _productTemplates = new Dictionary<uint, Template_t>();

            public Template_t TemplateDefaultDevice {
                get;
                private set;
            }

            public Template_t TemplateDefaultDrive {
                get;
                private set;
            }

            public Template_t TemplateDefaultAxis {
                get;
                private set;
            }

            /// <summary>
            /// A null vendor or one without templates leaves all three defaults null and the
            /// product map empty. In that case GetDeviceTemplate always returns null.
            /// </summary>
            public VendorInfo(Vendor_t vendorInfo) {
                if (vendorInfo == null) {
                    return;
                }
                var templates = _templates = vendorInfo.Templates;
                if (templates == null || templates.Length == 0) {
                    return;
                }
                // Each default is the first template with exactly that ID. Later templates with
                // the same ID are ignored.
                TemplateDefaultDevice = templates.FirstOrDefault(t => t.ID == "DefaultDevice");
                TemplateDefaultDrive = templates.FirstOrDefault(t => t.ID == "DefaultDrive");
                TemplateDefaultAxis = templates.FirstOrDefault(t => t.ID == "DefaultAxis");
                // Each product ID maps to the template listing it. If a product appears under
                // several templates, the last one wins.
                foreach (var template in _templates) {
                    var products = template.Products;
                    if (products != null && products.Length > 0) {
                        foreach (var product in products) {
                            var productID = product.ID;
                            if (template != null) {
                                _productTemplates[productID] = template;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// A known nonzero product ID returns its template. Otherwise a drive gets
            /// DefaultDrive, falling back to DefaultDevice when that is null, and a non-drive gets
            /// DefaultDevice.
            /// </summary>
            public Template_t GetDeviceTemplate(uint? productID, bool isDrive) {
                Template_t result = null;
                if (productID.HasValue) {
                    uint productIDValue = productID.Value;
                    if (productIDValue != 0 && _productTemplates.ContainsKey(productIDValue)) {
                        result = _productTemplates[productIDValue];
                    }
                }
                if (result == null) {
                    if (isDrive) {
                        result = TemplateDefaultDrive;
                        if (result == null) {
                            return TemplateDefaultDevice;
                        }
                    } else {
                        return TemplateDefaultDevice;
                    }
                }
                return result;
            }
        }
    }
}
