using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using System.IO;
using System.Xml.Linq;
using NameAndId = Jalvador.CommunicationsLibrary.ETHERCAT.NameAndId;
using ProfileInfo_t = Jalvador.CommunicationsLibrary.ETHERCAT.ProfileInfo_t;
using PDOEntry_t = Jalvador.CommunicationsLibrary.ETHERCAT.PDOEntry_t;
using PDOType_e = Jalvador.CommunicationsLibrary.ETHERCAT.PDOType_e;
using Protocol_e = Jalvador.CommunicationsLibrary.ETHERCAT.Protocol_e;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
  internal static class EtherCATStaticData
  {
    #region Public Members

    #region Public Static Methods


    /// <summary>
    /// Retrieves the name of the vendor with the specified ID.
    /// </summary>
    /// <param name="vid">The ID of the vendor whose name is to be retrieved.</param>
    /// <param name="context">An optional communications context in which to do the work if needs to be uploaded.</param>
    /// <returns>The name of the specified vendor, if it's known. Otherwise, null.</returns>
    public static string GetVendorName(uint vid, ICommunicationsContext context = null)
    {
      var vendorProductProfiles = GetVendorInfo(vid, context);
      var vendor = vendorProductProfiles == null ? null : vendorProductProfiles.Item1;
      return vendor != null ? vendor.Name : null;
    }


    /// <summary>
    /// Gets the known vendors.
    /// </summary>
    /// <returns>The known vendors.</returns>
    public static IEnumerable<NameAndId> GetVendors()
    {
      FetchKnownVendorsIfNeeded(null);
      return s_VendorsProductsAndProfiles.Select(vap => vap.Item1).ToList();
    }

    /// <summary>
    /// Retrieves the name of the specified vendor's product with the specified ID.
    /// </summary>
    /// <param name="vid">The ID of the vendor which owns the product whose name is to be retrieved.</param>
    /// <param name="pid">The ID of the product whose name is to be retrieved.</param>
    /// <param name="context">An optional communications context in which to do the work if needs to be uploaded.</param>
    /// <returns>The name of the specified product, if it's known. Otherwise, null.</returns>
    public static string GetProductName(uint vid, uint pid, ICommunicationsContext context = null)
    {
      var vendorProductProfiles = GetProductInfo(vid, pid, context);
      var product = vendorProductProfiles == null ? null : vendorProductProfiles.Item1;
      return product != null ? product.Name : null;
    }

    /// <summary>
    /// Gets the known products of the specified vendor.
    /// </summary>
    /// <param name="vid">The ID of the vendor whose products are to be retrieved.</param>
    /// <returns>The known products for that vendor, if any.</returns>
    public static IEnumerable<NameAndId> GetProducts(uint vid)
    {
      // The vendor entry is looked up before its products are fetched; the product list is then
      // filled in place inside that same entry, so the returned projection sees it.
      Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>> vendorProductProfiles = GetVendorInfo(vid, null);
      FetchKnownProductsForVendorIfNeeded(vendorProductProfiles, null);
      FetchKnownVendorsIfNeeded(null);
      return vendorProductProfiles != null ? vendorProductProfiles.Item2.Select(vap => vap.Item1).ToList() : null;
    }


    /// <summary>
    /// Gets the known profiles for the specified vendor's product.
    /// </summary>
    /// <param name="vid">The ID of the vendor whose product's profiles are to be retrieved.</param>
    /// <param name="pid">The ID of the vendor's product whose profiles are to be retrieved.</param>
    /// <param name="context">An optional communications context in which to do the work if needs to be uploaded.</param>
    /// <returns>The known profiles for that vendor's product, if any.</returns>
    public static IEnumerable<ProfileInfo_t> GetProfiles(uint vid, uint pid, ICommunicationsContext context = null)
    {
      var vendorProductProfiles = GetProductInfo(vid, pid, context);
      // The product entry is found first, fetching vendors and products as needed, and then its
      // profile list is filled in place before it is returned.
      FetchKnownProfilesIfNeeded(vid, vendorProductProfiles, context);
      return vendorProductProfiles == null ? null : vendorProductProfiles.Item2;
    }

    #endregion

    //*************************************************************************

    #region Private Static Methods

    /// <summary>
    /// Gets the list of known vendors, products and/or profiles for the specified vendor.
    /// </summary>
    /// <param name="vid">The ID of the vendor whose information is to be retrieved.</param>
    /// <param name="context">An optional communications context in which the information would be uploaded if needed.</param>
    /// <returns>The information, if any.</returns>
    /// <remarks>
    /// <see cref="FetchKnownVendorsIfNeeded"/> and <see cref="FetchKnownProductsForVendorIfNeeded"/>
    /// and/or <see cref="FetchKnownProfilesIfNeeded"/> should be called before this to ensure that the list of
    /// known products and/or profiles for that vendor is complete if it needs to be uploaded.
    /// </remarks>
    private static Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>> GetVendorInfo(uint vid, ICommunicationsContext context)
    {
      FetchKnownVendorsIfNeeded(context);
      // Returns null when no vendor has this ID, including when the controller is unsupported or
      // the upload failed and the list is empty.
      return s_VendorsProductsAndProfiles.FirstOrDefault(vap => vap.Item1.Id == vid);
    }

    /// <summary>
    /// Fetches the known vendors if running on a supported motion controller.
    /// </summary>
    /// <param name="context">An optional communications context in which to do the work if needs to be uploaded.</param>
    /// <remarks>
    /// Note that the name and ID of each vendor fetched from the motion controller will be put in the
    /// <see cref="s_VendorsProductsAndProfiles"/> collection with an initially empty collection of products and profiles.
    /// </remarks>
    private static void FetchKnownVendorsIfNeeded(ICommunicationsContext context)
    {
      // The vendor list is fetched only while the cache is empty; once any vendors are held,
      // loaded from the cache file or fetched before, no upload happens until Reset clears it.
      if (EtherCATPlugIn.IsSupported && (s_VendorsProductsAndProfiles.Count == 0))
      {
        ExecuteInContext(context, (oc) =>
        {
          var newCommandQueue = MPSingletons.CommandQueue;
          var progressIndicator = CancelableOperation.Progress;
          progressIndicator.LogMessage(Properties.Localizable.StrFetchingKnownEtherCATVendors);
          IEnumerable<NameAndId> vendors;
          using (new SimpleProgressHelper(progressIndicator, useBusyState: true, showPercentageAndTimeLeft: true))
          {
            if (!ETHERCAT.ExecuteGetKnownVendorsList(newCommandQueue, out vendors, oc))
            {
              throw new ApplicationException(oc.Error.ErrorString);
            }
          }
          // Each vendor starts with an empty product list, which
          // FetchKnownProductsForVendorIfNeeded later takes as the sign that its products still
          // need fetching.
          foreach (var vidAndName in vendors)
          {
            s_VendorsProductsAndProfiles.Add(
              Tuple.Create(
                vidAndName,
                new List<Tuple<NameAndId, List<ProfileInfo_t>>>()
              )
            );
          }
        }
        );
      }
    }

    /// <summary>
    /// Gets the list of known products and/or profiles for the specified product of the specified vendor.
    /// </summary>
    /// <param name="vid">The ID of the vendor whose information is to be retrieved.</param>
    /// <param name="pid">The ID of the vendor's product whose information is to be retrieved.</param>
    /// <param name="context">An optional communications context in which the information would be uploaded if needed.</param>
    /// <returns>The information, if any.</returns>
    /// <remarks>
    /// <see cref="FetchKnownVendorsIfNeeded"/> and <see cref="FetchKnownProductsForVendorIfNeeded"/>
    /// and/or <see cref="FetchKnownProfilesIfNeeded"/> should be called before this to ensure that the list of
    /// known products and/or profiles for that vendor is complete if it needs to be uploaded.
    /// </remarks>
    private static Tuple<NameAndId, List<ProfileInfo_t>> GetProductInfo(uint vid, uint pid, ICommunicationsContext context)
    {
      var vendorAndProducts = GetVendorInfo(vid, context);
      FetchKnownProductsForVendorIfNeeded(vendorAndProducts, context);
      var products = vendorAndProducts == null ? null : vendorAndProducts.Item2;
      // Returns null when either the vendor or the product with this ID is unknown.
      return products == null ? null : products.FirstOrDefault(p => p.Item1.Id == pid);
    }

    /// <summary>
    /// Fetches the known products for the specified vendor if running on a supported motion controller.
    /// </summary>
    /// <param name="vendorAndProducts">The name and ID of the vendor whose list of known products is to be added to.</param>
    /// <param name="context">An optional communications context in which to do the work if needs to be uploaded.</param>
    /// <remarks>
    /// Note that the name and ID of each product of the specified vendor fetched from the motion controller
    /// will be put in the <see cref="vendorAndProducts"/> collection with an initially empty collection of profiles.
    /// </remarks>
    private static void FetchKnownProductsForVendorIfNeeded(Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>> vendorAndProducts, ICommunicationsContext context)
    {
      // An empty product list is the only sign that the products were never fetched, so a vendor
      // that really has no products is asked for them again on each call.
      if (EtherCATPlugIn.IsSupported && (vendorAndProducts != null) && (vendorAndProducts.Item2.Count == 0))
      {
        ExecuteInContext(context, (oc) =>
        {
          var newCommandQueue = MPSingletons.CommandQueue;
          var progressIndicator = CancelableOperation.Progress;
          var vendor = vendorAndProducts.Item1;
          var vid = vendor.Id;
          progressIndicator.LogMessage(string.Format(Properties.Localizable.StrFetchingKnownEtherCATProductsFor_0_, vendor.Name));
          IEnumerable<NameAndId> productIdsAndNames;
          using (var sph = new SimpleProgressHelper(progressIndicator, useBusyState: true, showPercentageAndTimeLeft: true))
          {
            // The controller reports products in one of two formats; the old format packs every
            // vendor's products into one raw slave configuration, so it is parsed whole and only
            // the entry whose ID matches this vendor is kept.
            if (EtherCATPlugIn.IsUsingNewFormat)
            {
              if (!ETHERCAT.ExecuteGetKnownProductsList(newCommandQueue, vid, out productIdsAndNames, oc))
              {
                throw new ApplicationException(oc.Error.ErrorString);
              }
              // The first entry of the new-format product list is dropped here, so only the
              // entries after it become products of this vendor.
              productIdsAndNames = productIdsAndNames.Skip(1);
            }
            else
            {
              string[] rawConfigData;
              if (!ETHERCAT.ExecuteGetRawInternalSlaveConfig(newCommandQueue, vid, 0 /*slave*/, out rawConfigData, oc))
              {
                throw new ApplicationException(oc.Error.ErrorString);
              }
              List<Tuple<NameAndId, List<NameAndId>>> productDataProfileIdsAndNames = new List<Tuple<NameAndId, List<NameAndId>>>();
              // A null profile collection is passed because only the product names and IDs are
              // wanted here; the profiles of each product are fetched later, one product at a
              // time.
              ETHERCAT.ParseRawPDODataOld(rawConfigData, (ICollection<ProfileInfo_t>)null, productDataProfileIdsAndNames);
              var productIdsAndNamesOld =
                  (from vap_ in productDataProfileIdsAndNames
                  where (vap_.Item1.Id == vid)
                  select vap_).FirstOrDefault();
              // When the old-format data has no entry for this vendor, no products are added and
              // the vendor's list stays empty, so a later call will try the upload again.
              productIdsAndNames = productIdsAndNamesOld == null ? null : productIdsAndNamesOld.Item2;
            }
          }
          var productProfiles = vendorAndProducts.Item2;
          if (productIdsAndNames != null)
          {
            foreach (var pidAndName in productIdsAndNames)
            {
              productProfiles.Add(Tuple.Create(pidAndName, new List<ProfileInfo_t>()));
            }
          }
        }
        );
      }
    }

    /// <summary>
    /// Fetches the known profiles for the specified vendor's product if running on a supported motion controller.
    /// </summary>
    /// <param name="vid">The ID of the vendor which owns the product whose list of known profiles is to be added to.</param>
    /// <param name="productAndProfiles">The name and ID of the vendor's product whose list of known profiles is to be added to.</param>
    /// <param name="context">An optional communications context in which to do the work if needs to be uploaded.</param>
    /// <remarks>
    /// Note that the name and ID of each profile of the specified product owned by the specified vendor
    /// fetched from the motion controller will be put in the <see cref="productAndProfiles"/> collection.
    /// </remarks>
    private static void FetchKnownProfilesIfNeeded(uint vid, Tuple<NameAndId, List<ProfileInfo_t>> productAndProfiles, ICommunicationsContext context)
    {
      // As with products, an empty profile list means "not yet fetched", and a product with no
      // profiles triggers a fresh upload every time.
      if (EtherCATPlugIn.IsSupported && (productAndProfiles != null) && (productAndProfiles.Item2.Count == 0))
      {
        ExecuteInContext(context, (oc) =>
        {
          var newCommandQueue = MPSingletons.CommandQueue;
          var progressIndicator = CancelableOperation.Progress;
          var product = productAndProfiles.Item1;
          progressIndicator.LogMessage(string.Format(Properties.Localizable.StrFetchingKnownEtherCATProfilesFor_0_, product.Name));
          string[] rawPDOData;
          using (new SimpleProgressHelper(progressIndicator, useBusyState: true, showPercentageAndTimeLeft: true))
          {
            if (!ETHERCAT.ExecuteGetRawInternalSlavePDOConfig(newCommandQueue, vid, product.Id, out rawPDOData, oc))
            {
              throw new ApplicationException(oc.Error.ErrorString);
            }
          }
          var profiles = productAndProfiles.Item2;
          // The raw PDO data must be parsed with the parser matching the controller's format; both
          // parsers add straight into the product's profile list held in the cache.
          if (EtherCATPlugIn.IsUsingNewFormat)
          {
            ETHERCAT.ParseRawPDODataNew(rawPDOData, profiles);
          }
          else
          {
            ETHERCAT.ParseRawPDODataOld(rawPDOData, profiles, null);
          }
        }
        );
      }
    }


    /// <summary>
    /// Executes the specified operation in the specified communications context if any.
    /// </summary>
    /// <param name="context">The communications context in which to perform the operation. Can be null.</param>
    /// <param name="action">The operation to be performed.</param>
    /// <remarks>
    /// If the context isn't supplied, the action will be performed in a one of its own.
    /// </remarks>
    private static void ExecuteInContext(ICommunicationsContext context, Action<ICommunicationsContext> action)
    {
      // Every failure, including the ApplicationException thrown when a controller command fails,
      // is logged and swallowed here, so callers see a missing or empty list rather than an
      // exception.
      try
      {
        if (context != null)
        {
          action(context);
        }
        else
        {
          // With no caller context, the work runs in a thread of its own with a fresh
          // communications context; the 500 is passed on to ExecuteInThread unchanged.
          CancelableOperation.ExecuteInThread<ICommunicationsContext>(action, new SimpleCommunicationsContext(), 500);
        }
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogMessageType.Error, ex.Message);
      }
    }
    #endregion

    //*************************************************************************

    #region Public Static Methods

    /// <summary>
    /// Loads the previously-saved cached data from the cache file.
    /// </summary>
    public static void LoadCachedData()
    {
      if (SharedLibSettings.Default.CacheStaticControllerData)
      {
        var staticVendors = s_VendorsProductsAndProfiles;
        // Loading and saving lock the shared list, but the fetch methods add to it without taking
        // this lock.
        lock (staticVendors)
        {
          // The list is cleared before reading, so a missing, unreadable or badly formed file
          // leaves it empty and the data is uploaded from the controller on first use.
          staticVendors.Clear();
          try
          {
            var vendorsElement = XElement.Load(s_CacheFileName);
            // A root element with any other name is ignored, leaving the list empty.
            if (vendorsElement.Name == _keyVendors)
            {
              var xeVendors = vendorsElement.Elements(_keyVendor);
              foreach (XElement xeVendor in xeVendors)
              {
                // Missing attributes fall back to defaults: ID 0 and an empty name for vendors and
                // products, profile number -1, and PDO type -1.
                var vid = xeVendor.GetAttributeValueOrDefault<uint>(_keyId, 0);
                var vendorName = xeVendor.GetAttributeValueOrDefault<string>(_keyName, string.Empty);
                var productProfiles = new List<Tuple<NameAndId, List<ProfileInfo_t>>>();
                // Vendors and products are added before their children are read, so an exception
                // partway through leaves the earlier entries in place rather than an empty list.
                staticVendors.Add(
                  Tuple.Create(
                    new NameAndId(vid, vendorName),
                    productProfiles
                  )
                );
                var xeProducts = xeVendor.Elements(_keyProduct);
                foreach (var xeProduct in xeProducts)
                {
                  var pid = xeProduct.GetAttributeValueOrDefault<uint>(_keyId, 0);
                  var productName = xeProduct.GetAttributeValueOrDefault<string>(_keyName, string.Empty);
                  var profiles = new List<ProfileInfo_t>();
                  productProfiles.Add(
                    Tuple.Create(
                      new NameAndId(pid, productName),
                      profiles
                    )
                  );
                  var xeProfiles = xeProduct.Elements(_keyProfile);
                  foreach (var xeProfile in xeProfiles)
                  {
                    int profileNo = xeProfile.GetAttributeValueOrDefault<int>(_keyNo, -1);
                    Protocol_e protocol = xeProfile.GetAttributeValueOrDefault<Protocol_e>(_keyProtocol, default(Protocol_e));
                    uint axisType = xeProfile.GetAttributeValueOrDefault<uint>(_keyAxisType, 0);
                    XElement xeRxPDOEntries = xeProfile.Element(_keyRxPDOs);
                    // A profile without an RxPDOs or TxPDOs element gets a null entry list rather
                    // than an empty one.
                    List<PDOEntry_t> rxPDOEntries = xeRxPDOEntries == null ? null :
                      xeRxPDOEntries.Elements(_keyPDO).Select(xePDO => Xml2PDO(xePDO)).ToList();
                    XElement xeTxPDOEntries = xeProfile.Element(_keyTxPDOs);
                    List<PDOEntry_t> txPDOEntries = xeTxPDOEntries == null ? null :
                      xeTxPDOEntries.Elements(_keyPDO).Select(xePDO => Xml2PDO(xePDO)).ToList();
                    // The vendor and product IDs of each profile come from its enclosing elements;
                    // the file does not store them on the profile itself.
                    var profile = new ProfileInfo_t(vid, pid, protocol, axisType, profileNo, rxPDOEntries, txPDOEntries);
                    profiles.Add(profile);
                  }
                }
              }
            }
          }
          catch (Exception)
          {
            // Oh well, this didn't work. Just go with the empty list we already have.
          }
        }
      }
    }

    /// <summary>
    /// Saves the cached data to the cache file.
    /// </summary>
    public static void SaveCachedData()
    {
      if (SharedLibSettings.Default.CacheStaticControllerData)
      {
        var staticVendors = s_VendorsProductsAndProfiles;
        lock (staticVendors)
        {
          var xeVendors = new XElement(
            _keyVendors,
            from vendorAndProducts in staticVendors
            let vendor = vendorAndProducts.Item1
            let vid = vendor.Id
            let vendorName = vendor.Name
            let vendorProducts = vendorAndProducts.Item2
            orderby vid ascending
            select
              new XElement(
                _keyVendor,
                new XAttribute(_keyId, vid),
                new XAttribute(_keyName, vendor.Name),
                from productProfiles in vendorProducts
                let product = productProfiles.Item1
                let profiles = productProfiles.Item2
                let pid = product.Id
                let productName = product.Name
                orderby pid ascending
                select
                  new XElement(
                    _keyProduct,
                    new XAttribute(_keyId, pid),
                    new XAttribute(_keyName, productName),
                    from profile
                    in profiles
                    select
                      new XElement(
                        _keyProfile,
                        new XAttribute(_keyNo, profile.ProfileNo),
                        new XAttribute(_keyAxisType, profile.AxisType),
                        new XAttribute(_keyProtocol, profile.Protocol),
                        new XElement(
                          _keyRxPDOs,
                          profile.RxPDOEntries.Select((pdo) => PDO2Xml(pdo))
                        ),
                        new XElement(
                          _keyTxPDOs,
                          profile.TxPDOEntries.Select((pdo) => PDO2Xml(pdo))
                        )
                      )
                  )
              )
          );
          // Only writing the file is guarded; a failure while building the XML above is not caught
          // here.
          try
          {
            xeVendors.Save(s_CacheFileName);
          }
          catch (Exception)
          {
            // Well, that didn't work. Oh well.
          }
        }
      }
    }

    /// <summary>
    /// Converts the specified XML element to its corresponding PDO entry.
    /// </summary>
    /// <param name="xePDO">The XML element containing the information to be converted.</param>
    /// <returns>The corresponding PDO information.</returns>
    private static PDOEntry_t Xml2PDO(XElement xePDO)
    {
      // The PDO entry's Index is stored under the "No" attribute, and its description is kept as
      // the element's text.
      int pdoNo = xePDO.GetAttributeValueOrDefault<int>(_keyNo, -1);
      PDOType_e pdoType = xePDO.GetAttributeValueOrDefault<PDOType_e>(_keyType, (PDOType_e)(-1));
      int pdoLength = xePDO.GetAttributeValueOrDefault<int>(_keyLength, 0);
      return new PDOEntry_t(pdoNo, pdoType, xePDO.Value, pdoLength);
    }

    /// <summary>
    /// Converts the specified PDO entry to its XML representation.
    /// </summary>
    /// <param name="pdo">The PDO entry to be converted.</param>
    /// <returns>The resulting XML element.</returns>
    private static XElement PDO2Xml(PDOEntry_t pdo)
    {
      return new XElement(
        _keyPDO,
        new XAttribute(_keyNo, pdo.Index),
        new XAttribute(_keyLength, pdo.Length),
        new XAttribute(_keyType, pdo.Type),
        pdo.Description
      );
    }
    #endregion

    /// <summary>
    /// Resets the known vendors and profiles back to an empty state.
    /// </summary>
    public static void Reset()
    {
      // Clearing the list makes the next lookup upload the vendors from the controller again.
      lock (s_VendorsProductsAndProfiles)
      {
        s_VendorsProductsAndProfiles.Clear();
      }
    }
    #endregion

    //*************************************************************************

    #region Private Constant Definitions
    private const string _keyVendors = "Vendors";
    private const string _keyVendor = "Vendor";
    private const string _keyProduct = "Product";
    private const string _keyProfile = "Profile";
    private const string _keyId = "Id";
    private const string _keyName = "Name";
    private const string _keyNo = "No";
    private const string _keyAxisType = "AxisType";
    private const string _keyProtocol = "Protocol";
    private const string _keyRxPDOs = "RxPDOs";
    private const string _keyTxPDOs = "TxPDOs";
    private const string _keyPDO = "PDO";
    private const string _keyLength = "Length";
    private const string _keyType = "Type";
    #endregion

    #region Private Static Data Members
    /// <summary>
    /// Each vendor holds its products and each product holds its profiles; the inner lists are
    /// filled lazily and shared by reference with the lookup results.
    /// </summary>
    private static List<Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>>>
      s_VendorsProductsAndProfiles = new List<Tuple<NameAndId, List<Tuple<NameAndId, List<ProfileInfo_t>>>>>();
    private static readonly string s_CacheFileName = CacheFileHelper.GetCacheFileName("ecat_vppl");
    #endregion
  }
}
