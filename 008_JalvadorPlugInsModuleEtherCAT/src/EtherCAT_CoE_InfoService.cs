/*
 * Fetches, caches and persists CoE object and entry descriptions for one EtherCAT device.
 * GetObjectInfo and GetEntryInfo first look in locked in-memory dictionaries. On a miss they run a
 * device query through ExecuteInContext, either on the caller's communications context or in a new
 * thread with a fresh one, and store the result unless the operation was canceled. Entries are
 * keyed by a 64-bit merged index built from index and subindex. LoadFromCache and SaveToCache move
 * both dictionaries to and from a per-vendor, per-product XML file via ToXml and FromXml, which
 * rely on the extension methods in EtherCAT_CoE_Extensions; those extensions also translate
 * between CoE data types and parameter data types.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// This class represents the information service for CoE (object and entry) information.
    /// </summary>
    class EtherCAT_CoE_InfoService
    {
        #region Public Properties
        /// <summary>
        /// Set only in the constructor. Queries use its Slot and Address, and the cache file name
        /// uses its VendorID and ProductID.
        /// </summary>
        public EtherCATDevice Device
        {
            get;
            private set;
        }
        #endregion Public Properties

        #region Private Members
        /// <summary>
        /// Object descriptions keyed by CoE index. A stored null marks a failed query: ContainsKey
        /// is then true, so later calls return null without asking the device again. The dictionary
        /// instance itself is the lock object.
        /// </summary>
        private System.Collections.Generic.Dictionary<uint, Jalvador.CommunicationsLibrary.ETHERCAT.CoE.ObjectInfo> _objectInfos = new System.Collections.Generic.Dictionary<uint, Jalvador.CommunicationsLibrary.ETHERCAT.CoE.ObjectInfo>();
        /// <summary>
        /// Entry descriptions keyed by ToMergedIndex(index, subIndex), with the same null and
        /// locking rules as _objectInfos.
        /// </summary>
        private System.Collections.Generic.Dictionary<ulong, Jalvador.CommunicationsLibrary.ETHERCAT.CoE.EntryInfo> _entryInfos = new System.Collections.Generic.Dictionary<ulong, Jalvador.CommunicationsLibrary.ETHERCAT.CoE.EntryInfo>();
        #endregion Private Members

        #region Constructor
        public EtherCAT_CoE_InfoService(EtherCATDevice device)
        {
            Device = device;
        }
        #endregion Constructor

        #region Index/SubIndex to Index as UInt64
        /// <summary>
        /// The index goes into the upper 32 bits and subIndex into the lower 32. Because subIndex
        /// fits in 32 bits, the addition never carries into the index part. Example: index 0x1018
        /// with subIndex 2 gives 0x0000101800000002.
        /// </summary>
        public ulong ToMergedIndex(uint index, uint subIndex)
        {
            return (((ulong)index) << 32) + subIndex;
        }
        /// <summary>
        /// Inverse of ToMergedIndex: 0x0000101800000002 gives index 0x1018 and subIndex 2.
        /// </summary>
        public void FromMergedIndex(ulong mergedIndex, out uint index, out uint subIndex)
        {
            subIndex = SubIndexFromMergedIndex(mergedIndex);
            index = IndexFromMergedIndex(mergedIndex);
        }
        public uint IndexFromMergedIndex(ulong mergedIndex)
        {
            return (uint)(mergedIndex >> 32);
        }
        public uint SubIndexFromMergedIndex(ulong mergedIndex)
        {
            return (uint)(mergedIndex & 0xFFFFFFFF);
        }
        #endregion Index/SubIndex to Index as UInt64

        #region Cache
        /// <summary>
        /// Returns null, which makes both cache methods do nothing, unless a device is set and
        /// IsInitialized is true. The name depends only on VendorID and ProductID, so every device
        /// with the same pair shares one file.
        /// </summary>
        private string GetCacheFileName()
        {
            if (Device == null || (Device.IsInitialized == null || Device.IsInitialized == false))
                return null;
            return System.IO.Path.Combine(SharedLibrary.CacheFileHelper.s_CacheFolder, String.Format("CoE_InfoService_{0}_{1}.ecat_coe_is", Device.VendorID, Device.ProductID));
        }
        /// <summary>
        /// Merges the file into the dictionaries through FromXml without clearing them first. Any
        /// exception, such as a missing file or malformed XML, is swallowed, and entries read
        /// before the failure stay in place.
        /// </summary>
        public void LoadFromCache()
        {
            try
            {
                string cacheFileName = GetCacheFileName();

                if (cacheFileName != null)
                {
                    XElement xeInfoService = XElement.Load(cacheFileName);
                    FromXml(xeInfoService);
                }
            }
            catch (Exception) // ignore
            {
            }
        }
        /// <summary>
        /// Writes the current ToXml result over the cache file. Any exception is swallowed, so a
        /// failed save goes unreported.
        /// </summary>
        public void SaveToCache()
        {
            try
            {
                string cacheFileName = GetCacheFileName();

                if (cacheFileName != null)
                {
                    XElement xeInfoService = ToXml();
                    xeInfoService.Save(cacheFileName);
                }
            }
            catch (Exception) // ignore
            {
            }
        }
        #endregion Cache

        #region Methods
        /// <summary>
        /// This method gets the object info
        /// </summary>
        public ObjectInfo GetObjectInfo(uint index, Jalvador.CommunicationsLibrary.ICommunicationsContext context = null)
        {
            // The lock is released before the device query so other lookups are not blocked during
            // communication. Two concurrent misses on the same index may therefore both query, and
            // the later write wins.
            lock (_objectInfos)
            {
                if (_objectInfos.ContainsKey(index))
                    return _objectInfos[index];
            }

            // Captured by the lambda; it stays null if ExecuteInContext catches an exception
            // before the query assigns it.
            ObjectInfo objectInfo = null;
            ExecuteInContext(context, (oc) =>
            {
                Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(String.Format(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrRetrievingCoEObject_0_ViaInfoService___, index));

                bool success = ExecuteGetCoEObjectInfo(SharedLibrary.MPSingletons.CommandQueue, Device.Slot, Device.Address, index, out objectInfo, oc);

                // A canceled operation stores nothing, so the next call retries; otherwise a
                // failed query caches null.
                if (oc.Cancel == false)
                    lock (_objectInfos)
                        _objectInfos[index] = success ? objectInfo : null;
            });

            return objectInfo;
        }

        public EntryInfo GetEntryInfo(uint index, uint subIndex, Jalvador.CommunicationsLibrary.ICommunicationsContext context = null)
        {
            ulong mergedIndex = ToMergedIndex(index, subIndex);
            lock (_entryInfos)
            {
                if (_entryInfos.ContainsKey(mergedIndex))
                    return _entryInfos[mergedIndex];
            }

            EntryInfo entryInfo = null;
            ExecuteInContext(context, (oc) =>
            {
                Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(String.Format(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrRetrievingCoEObjectEntry_0_1_ViaInfoService, index, subIndex));
                bool success = ExecuteGetCoEObjectEntryInfo(SharedLibrary.MPSingletons.CommandQueue, Device.Slot, Device.Address, index, subIndex, out entryInfo, oc);

                // Same rule as GetObjectInfo: cancellation leaves the key absent, and failure
                // caches null under the merged key.
                if (oc.Cancel == false)
                    lock (_entryInfos)
                        _entryInfos[mergedIndex] = success ? entryInfo : null;
            });

            return entryInfo;
        }

        /// <summary>
        /// Get list of known CoE objects.
        /// </summary>
        public UInt32[] GetKnownObjects(Jalvador.CommunicationsLibrary.ICommunicationsContext context = null)
        {
            // Not cached: each call queries the device.
            UInt32[] objs = null;

            ExecuteInContext(context, (oc) =>
            {
                Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrRetrievingCoEObjectsListViaInfoService);

                CommandQueue cmdQ = SharedLibrary.MPSingletons.Controller.CommandQueue;
                // A failed list request throws with the context's error text. ExecuteInContext
                // catches and logs it, so the caller receives whatever objs holds at that point
                // rather than an exception.
                if (!ExecuteGetCoEObjectsList(cmdQ, Device.Slot, Device.Address, 1, out objs, oc))
                    throw new ApplicationException(oc.Error.ErrorString);

            });

            return objs;
        }

        #endregion Methods

        #region Helpers
        /// <summary>
        /// With a context, runs the action on the calling thread using that context. Without one,
        /// passes the action to CancelableOperation.ExecuteInThread with a new
        /// SimpleCommunicationsContext. Exceptions from either path are logged as errors and not
        /// rethrown, so callers learn of failure only through their captured results.
        /// </summary>
        public static void ExecuteInContext(Jalvador.CommunicationsLibrary.ICommunicationsContext context, Action<Jalvador.CommunicationsLibrary.ICommunicationsContext> action)
        {
            try
            {
                if (context != null)
                {
                    action(context);
                }
                else
                {
                    CancelableOperation.ExecuteInThread(action, new SimpleCommunicationsContext(), 2000);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }
        #endregion Helpers

        #region XML Converters
        /// <summary>
        /// Root element name; FromXml ignores any element with a different name.
        /// </summary>
        public const string _keyInfoService = "CoE_InfoService";
        const string _keyObjectInfos = "ObjectInfos";
        const string _keyEntryInfos = "EntryInfos";

        /// <summary>
        /// Returns null when both dictionaries are empty. Null dictionary values from failed
        /// queries produce null content, which XElement ignores, so failures are not persisted and
        /// are queried again after a reload.
        /// </summary>
        public XElement ToXml()
        {
            XElement xeInfoService = new XElement(_keyInfoService);
            bool anyObjectDefinition = false;
            if (_objectInfos.Any() || _entryInfos.Any())
            {
                xeInfoService.Add(
                new XElement(_keyObjectInfos,
                    _objectInfos.Values.Select(objInfo => objInfo.ObjectInfoToXml())),
                new XElement(_keyEntryInfos,
                    _entryInfos.Values.Select(entryInfo => entryInfo.EntryInfoToXml())));
                anyObjectDefinition = true;
            }
            if (!anyObjectDefinition)
                return null;
            return xeInfoService;
        }
        public void FromXml(XElement xeInfoService)
        {
            // Existing keys are overwritten and other entries kept; missing sections are skipped.
            if (xeInfoService == null || xeInfoService.Name != _keyInfoService)
                return;

            XElement xeObjects = xeInfoService.Element(_keyObjectInfos);
            if (xeObjects != null)
                foreach (XElement xeObject in xeObjects.Elements())
                {
                    ObjectInfo objInfo = xeObject.ObjectInfoFromXml();
                    // Elements that fail validation in ObjectInfoFromXml are skipped rather than
                    // stored as null.
                    if (objInfo != null)
                        _objectInfos[objInfo.Index] = objInfo;
                }
            XElement xeEntries = xeInfoService.Element(_keyEntryInfos);
            if (xeEntries != null)
                foreach (XElement xeEntry in xeEntries.Elements())
                {
                    EntryInfo entryInfo = xeEntry.EntryInfoFromXml();
                    if (entryInfo != null)
                    {
                        // Each entry is rekeyed from its own Index and SubIndex, matching the keys
                        // GetEntryInfo uses.
                        ulong mergedIndex = ToMergedIndex(entryInfo.Index, entryInfo.SubIndex);
                        _entryInfos[mergedIndex] = entryInfo;
                    }
                }
        }
        #endregion XML Converters
    }

    /// <summary>
    /// Holds the XML element and attribute names shared by the serializers below, plus conversions
    /// between CoE entry descriptions and device parameters.
    /// </summary>
    static class EtherCAT_CoE_Extensions
    {
        public const string _keyObjectInfo = "ObjectInfo";
        public const string _keyEntryInfo = "EntryInfo";
        public const string _keyIndex = "Index";
        public const string _keySubIndex = "SubIndex";
        public const string _keyMaxSubIndex = "MaxSubIndex";
        public const string _keyObjType = "ObjType";
        public const string _keyDataType = "DataType";
        public const string _keyName = "Name";
        public const string _keyData = "Data";
        public const string _keyAccess = "Access";
        public const string _keyBitLength = "BitLength";
        public const string _keyValueInfo = "ValueInfo";

        /// <summary>
        /// Builds a parameter from an entry: number is the CoE index and index is the subindex. The
        /// object's Name is used only when the object has MaxSubIndex 0; otherwise, or when that
        /// name is null, the entry's Data text is used. entryInfo must not be null.
        /// </summary>
        public static deviceParameter_t ConvertToParam(ObjectInfo objectInfo, EntryInfo entryInfo)
        {
            return new deviceParameter_t { number = entryInfo.Index, index = entryInfo.SubIndex, name = (objectInfo != null && objectInfo.MaxSubIndex == 0 ? objectInfo.Name : null) ?? entryInfo.Data, dataType = entryInfo.DataType.ConvertType() };
        }
        /// <summary>
        /// Maps each listed CoE data type to the parameter type of the same width and sign. Any
        /// other type returns -1 cast to paramDataType_t.
        /// </summary>
        public static paramDataType_t ConvertType(this CommunicationsLibrary.CO.DataType dataType)
        {
            switch (dataType)
            {
                case CommunicationsLibrary.CO.DataType.Bool: return paramDataType_t.@bool;
                case CommunicationsLibrary.CO.DataType.Int8: return paramDataType_t.@sbyte;
                case CommunicationsLibrary.CO.DataType.Uint8: return paramDataType_t.@byte;
                case CommunicationsLibrary.CO.DataType.Int16: return paramDataType_t.@short;
                case CommunicationsLibrary.CO.DataType.Uint16: return paramDataType_t.@ushort;
                case CommunicationsLibrary.CO.DataType.Int32: return paramDataType_t.@int;
                case CommunicationsLibrary.CO.DataType.Uint32: return paramDataType_t.@uint;
                case CommunicationsLibrary.CO.DataType.Int64: return paramDataType_t.@long;
                case CommunicationsLibrary.CO.DataType.Uint64: return paramDataType_t.@ulong;
                case CommunicationsLibrary.CO.DataType.Real32: return paramDataType_t.@float;
                case CommunicationsLibrary.CO.DataType.Real64: return paramDataType_t.@double;
                case CommunicationsLibrary.CO.DataType.String: return paramDataType_t.@string;
            }
            return (paramDataType_t)(-1);
        }
        /// <summary>
        /// Not an exact inverse: enumList and bitfield map to Int32 and stringList maps to String,
        /// so enumList converted there and back becomes int. Unlisted values return -1 cast to
        /// DataType.
        /// </summary>
        public static CommunicationsLibrary.CO.DataType ConvertType(this paramDataType_t dataType)
        {
            switch (dataType)
            {
                case paramDataType_t.@bool: return CommunicationsLibrary.CO.DataType.Bool;
                case paramDataType_t.@sbyte: return CommunicationsLibrary.CO.DataType.Int8;
                case paramDataType_t.@byte: return CommunicationsLibrary.CO.DataType.Uint8;
                case paramDataType_t.@short: return CommunicationsLibrary.CO.DataType.Int16;
                case paramDataType_t.@ushort: return CommunicationsLibrary.CO.DataType.Uint16;
                case paramDataType_t.@int:
                case paramDataType_t.enumList:
                case paramDataType_t.bitfield: return CommunicationsLibrary.CO.DataType.Int32;
                case paramDataType_t.@uint: return CommunicationsLibrary.CO.DataType.Uint32;
                case paramDataType_t.@long: return CommunicationsLibrary.CO.DataType.Int64;
                case paramDataType_t.@ulong: return CommunicationsLibrary.CO.DataType.Uint64;
                case paramDataType_t.@float: return CommunicationsLibrary.CO.DataType.Real32;
                case paramDataType_t.@double: return CommunicationsLibrary.CO.DataType.Real64;
                case paramDataType_t.@string:
                case paramDataType_t.stringList: return CommunicationsLibrary.CO.DataType.String;
            }
            return (CommunicationsLibrary.CO.DataType)(-1);
        }

        public static XElement ObjectInfoToXml(this ObjectInfo objectInfo)
        {
            if (objectInfo == null)
                return null;
            // Index, ObjType and DataType are always written, the enums as int. The optional
            // attributes follow only when ValidFields marks them valid.
            XElement xeObject = new XElement(_keyObjectInfo, new XAttribute(_keyIndex, objectInfo.Index), new XAttribute(_keyObjType, (int)objectInfo.ObjType), new XAttribute(_keyDataType, (int)objectInfo.DataType));
            if (objectInfo.ValidFields.HasFlag(CommunicationsLibrary.ETHERCAT.CoE.InfoFields.name))
                xeObject.Add(new XAttribute(_keyName, objectInfo.Name));
            if (objectInfo.ValidFields.HasFlag(CommunicationsLibrary.ETHERCAT.CoE.InfoFields.maxSubIndex))
                xeObject.Add(new XAttribute(_keyMaxSubIndex, objectInfo.MaxSubIndex));
            return xeObject;
        }
        /// <summary>
        /// Returns null if the element name is wrong or any of Index, ObjType or DataType is
        /// missing. ValidFields is rebuilt from the attributes present, so a round trip through
        /// ObjectInfoToXml keeps the name and maxSubIndex flags. The explicit casts throw
        /// FormatException on non-numeric text, which propagates to the caller.
        /// </summary>
        public static ObjectInfo ObjectInfoFromXml(this XElement xeObjectInfo)
        {
            if (xeObjectInfo == null || xeObjectInfo.Name != _keyObjectInfo)
                return null;

            XAttribute xaIndex = xeObjectInfo.Attribute(_keyIndex);
            if (xaIndex == null)
                return null;
            XAttribute xaObjType = xeObjectInfo.Attribute(_keyObjType);
            if (xaObjType == null)
                return null;
            XAttribute xaDataType = xeObjectInfo.Attribute(_keyDataType);
            if (xaDataType == null)
                return null;
            ObjectInfo objInfo = new ObjectInfo { Index = (uint)xaIndex, ObjType = (CommunicationsLibrary.ETHERCAT.CoE.ObjType)(int)xaObjType,
                    DataType = (CommunicationsLibrary.CO.DataType)(int)xaDataType,
                    ValidFields = CommunicationsLibrary.ETHERCAT.CoE.InfoFields.objType | CommunicationsLibrary.ETHERCAT.CoE.InfoFields.dataType | CommunicationsLibrary.ETHERCAT.CoE.InfoFields.index };
            XAttribute xaName = xeObjectInfo.Attribute(_keyName);
            if (xaName != null)
            {
                objInfo.Name = (string)xaName;
                objInfo.ValidFields |= CommunicationsLibrary.ETHERCAT.CoE.InfoFields.name;
            }
            XAttribute xaMaxSubIndex = xeObjectInfo.Attribute(_keyMaxSubIndex);
            if (xaMaxSubIndex != null)
            {
                objInfo.MaxSubIndex = (uint)xaMaxSubIndex;
                objInfo.ValidFields |= CommunicationsLibrary.ETHERCAT.CoE.InfoFields.maxSubIndex;
            }

            return objInfo;
        }

        /// <summary>
        /// Index, SubIndex and DataType are always written. Data, Access, BitLength and ValueInfo
        /// are written only when their ValidFields flag is set, with the two enums stored as uint.
        /// </summary>
        public static XElement EntryInfoToXml(this EntryInfo entryInfo)
        {
            if (entryInfo == null)
                return null;
            XElement xeEntry = new XElement(_keyEntryInfo, new XAttribute(_keyIndex, entryInfo.Index), new XAttribute(_keySubIndex, entryInfo.SubIndex), new XAttribute(_keyDataType, (int)entryInfo.DataType));
            if (entryInfo.ValidFields.HasFlag(CommunicationsLibrary.ETHERCAT.CoE.InfoFields.data))
                xeEntry.Add(new XAttribute(_keyData, entryInfo.Data));
            if (entryInfo.ValidFields.HasFlag(CommunicationsLibrary.ETHERCAT.CoE.InfoFields.access))
                xeEntry.Add(new XAttribute(_keyAccess, (uint)entryInfo.Access));
            if (entryInfo.ValidFields.HasFlag(CommunicationsLibrary.ETHERCAT.CoE.InfoFields.bitLength))
                xeEntry.Add(new XAttribute(_keyBitLength, entryInfo.BitLength));
            if (entryInfo.ValidFields.HasFlag(CommunicationsLibrary.ETHERCAT.CoE.InfoFields.valueInfo))
                xeEntry.Add(new XAttribute(_keyValueInfo, (uint)entryInfo.ValueInfo));
            return xeEntry;
        }

        /// <summary>
        /// Mirrors EntryInfoToXml: returns null when the name is wrong or a required attribute is
        /// missing. Each optional attribute found both sets its field and adds its ValidFields
        /// flag. Numeric casts throw FormatException on malformed text.
        /// </summary>
        public static EntryInfo EntryInfoFromXml(this XElement xeEntryInfo)
        {
            if (xeEntryInfo == null || xeEntryInfo.Name != _keyEntryInfo)
                return null;

            XAttribute xaIndex = xeEntryInfo.Attribute(_keyIndex);
            if (xaIndex == null)
                return null;
            XAttribute xaSubIndex = xeEntryInfo.Attribute(_keySubIndex);
            if (xaSubIndex == null)
                return null;
            XAttribute xaDataType = xeEntryInfo.Attribute(_keyDataType);
            if (xaDataType == null)
                return null;
            EntryInfo entryInfo = new EntryInfo { Index = (uint)xaIndex, SubIndex = (uint)xaSubIndex,
                DataType = (CommunicationsLibrary.CO.DataType)(int)xaDataType,
                ValidFields = CommunicationsLibrary.ETHERCAT.CoE.InfoFields.index | CommunicationsLibrary.ETHERCAT.CoE.InfoFields.subIndex | CommunicationsLibrary.ETHERCAT.CoE.InfoFields.dataType };
            XAttribute xaData = xeEntryInfo.Attribute(_keyData);
            if (xaData != null)
            {
                entryInfo.Data = (string)xaData;
                entryInfo.ValidFields |= CommunicationsLibrary.ETHERCAT.CoE.InfoFields.data;
            }
            XAttribute xaAccess = xeEntryInfo.Attribute(_keyAccess);
            if (xaAccess != null)
            {
                entryInfo.Access = (CommunicationsLibrary.ETHERCAT.CoE.Access)(uint)xaAccess;
                entryInfo.ValidFields |= CommunicationsLibrary.ETHERCAT.CoE.InfoFields.access;
            }
            XAttribute xaBitLength = xeEntryInfo.Attribute(_keyBitLength);
            if (xaBitLength != null)
            {
                entryInfo.BitLength = (uint)xaBitLength;
                entryInfo.ValidFields |= CommunicationsLibrary.ETHERCAT.CoE.InfoFields.bitLength;
            }
            XAttribute xaValueInfo = xeEntryInfo.Attribute(_keyValueInfo);
            if (xaValueInfo != null)
            {
                entryInfo.ValueInfo = (CommunicationsLibrary.ETHERCAT.CoE.ValueInfo)(uint)xaValueInfo;
                entryInfo.ValidFields |= CommunicationsLibrary.ETHERCAT.CoE.InfoFields.valueInfo;
            }
            return entryInfo;
        }
    }
}
