/*
 * Loads XML data into objects, loads hardware images, and merges two objects of the same type.
 * Each XML entry point, whether it takes a file or a stream, first builds optional
 * schema-validating XmlReaderSettings through PrepareXmlSettingsForSchemaValidation and then
 * AddSchemaToXmlSettings. It then opens an XmlReader and passes it to DeserializeFromXMLReader,
 * which rewraps every failure as an ApplicationException that names the source. The image loaders
 * build file paths under the assembly's Images folder and pass them to LoadImageCore.
 * LoadImageCore shares a locked cache across threads and decodes images on the WPF dispatcher
 * thread. Merge uses reflection to copy values marked as set from a source object into a target,
 * recursing into nested objects and into array elements matched by key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Collections;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Helper functions for serializing data, parsing data, etc.
    /// </summary>
    public static class ParameterRepository
    {
        /// <summary>
        /// Resource-name prefixes; the controller prefix is the general prefix with
        /// "ControllerData." appended.
        /// </summary>
        public const string s_XMLDataStreamsPrefix = "Jalvador.SharedLibrary.XMLData.";
        public const string s_ControllerXMLDataStreamPrefix = s_XMLDataStreamsPrefix + "ControllerData.";

        /// <summary>
        /// This assembly is used both to locate the data and image folders and to open embedded
        /// schema streams in the overloads that take a resourceXSD name.
        /// </summary>
        private static Assembly s_ThisAssembly = typeof(ParameterRepository).Assembly;
        /// <summary>
        /// Every data and image folder below is derived once, at type initialization, from the
        /// directory the assembly was loaded from.
        /// </summary>
        public static readonly string s_AssemblyFolder = Path.GetDirectoryName(s_ThisAssembly.Location);
        public static readonly string FullXMLDataFolder = Path.Combine(s_AssemblyFolder, "XMLData");
        public static readonly string FullXMLDataDriveDataFolder = Path.Combine(FullXMLDataFolder, "DriveData");
        public static readonly string FullControllerStaticXMLDataFolder = Path.Combine(FullXMLDataFolder, @"ControllerData\Static\");

        public static readonly string FullHardwareImagesFolder = Path.Combine(s_AssemblyFolder, @"Images\Hardware");
        public static readonly string FullModulesImageFolder = Path.Combine(FullHardwareImagesFolder, "Modules");
        /// <summary>
        /// Fallback image for LoadControllerImage, used when the product ID is not positive or its
        /// own image cannot be loaded.
        /// </summary>
        private static readonly string UnknownControllerImagePath = Path.Combine(FullHardwareImagesFolder, "Controller_.png");

        /// <summary>
        /// Cache keyed by full image path and shared by all threads; every read and write happens
        /// under a lock on the dictionary itself.
        /// </summary>
        private static Dictionary<string, BitmapImage> imagesCache = new Dictionary<string, BitmapImage>();

        /// <summary>
        /// Marks the properties of an array element type that Merge uses to pair source and target
        /// elements. Two elements match only when all marked property values are equal, compared
        /// pairwise.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
        public class KeyAttribute : Attribute { }
        #region Static Data

        #region Load Controller Parameters

        /// <summary>
        /// Builds the path FullControllerStaticXMLDataFolder\Controller_&lt;id&gt;.xml, for example
        /// Controller_12.xml for ID 12, and hands it to staticDataHelper.ReadControllerData. The
        /// version argument plays no part in the path.
        /// </summary>
        public static void LoadControllerParameters(int controllerProductID, double controllerVersion, 
            out controllerStaticData_t data)
        {
            string staticDataXML = string.Format(@"{0}\Controller_{1}.xml",
                ParameterRepository.FullControllerStaticXMLDataFolder,
                controllerProductID);

            staticDataHelper.ReadControllerData(staticDataXML, out data);
        }
        #endregion Load Controller Parameters

        #endregion Static Data

        #region Basic Deserializing

        public static void DeserializeFromXMLFile<T>(string fileNameXML, Stream streamXSD, out T data)
            where T : class
        {

            // The settings stay null when no readable schema stream is given, so XmlReader.Create
            // uses its defaults and no validation takes place.
            XmlReaderSettings xrs = null;
            if (streamXSD != null && streamXSD.CanRead)
            {
                xrs = new XmlReaderSettings();
                // The validation type and handler are set before the schema is added. Errors found
                // while parsing the schema itself go to the same handler.
                PrepareXmlSettingsForSchemaValidation(xrs);

                AddSchemaToXmlSettings(xrs, streamXSD);
            }

            DeserializeFromXMLFile<T>(fileNameXML, xrs, out data);
        }

        public static void DeserializeFromXMLFile<T>(string fileNameXML, string resourceXSD, out T data)
            where T : class
        {

            // GetManifestResourceStream returns null for an unknown resource name, and the stream
            // overload treats null as "no schema", so the file is then read without validation.
            // The schema stream is disposed only after deserialization has finished.
            using (Stream xsdStream = s_ThisAssembly.GetManifestResourceStream(resourceXSD))
            {
                DeserializeFromXMLFile<T>(fileNameXML, xsdStream, out data);
            }
        }

        public static void DeserializeFromXMLFile<T>(string fileNameXML, XmlReaderSettings xrs, out T data)
            where T : class
        {
            string path;
            // Rooted paths are used as they are. Relative names resolve against FullXMLDataFolder,
            // so "DriveData\a.xml" becomes <assembly dir>\XMLData\DriveData\a.xml.
            if (Path.IsPathRooted(fileNameXML))
            {
                path = fileNameXML;
            }
            else
            {
                path = Path.Combine(FullXMLDataFolder, fileNameXML);
            }
            // Validation happens while the serializer reads, so schema errors surface inside
            // DeserializeFromXMLReader and receive its error wrapping.
            using (XmlReader reader = XmlReader.Create(path, xrs))
            {
                DeserializeFromXMLReader(reader, out data);
            }
        }

        public static void DeserializeFromXMLStream<T>(Stream streamXML, Stream streamXSD, out T data)
            where T : class
        {
            XmlReaderSettings xrs = null;
            if (streamXSD != null && streamXSD.CanRead)
            {
                xrs = new XmlReaderSettings();
                PrepareXmlSettingsForSchemaValidation(xrs);

                AddSchemaToXmlSettings(xrs, streamXSD);
            }

            DeserializeFromXMLStream<T>(streamXML, xrs, out data);
        }

        public static void DeserializeFromXMLStream<T>(Stream streamXML, string resourceXSD, out T data)
            where T : class
        {
            // As in the file overload, an unknown resource name leads to unvalidated reading, and
            // the schema stream is disposed after deserialization.
            using (Stream xsdStream = s_ThisAssembly.GetManifestResourceStream(resourceXSD))
            {
                DeserializeFromXMLStream<T>(streamXML, xsdStream, out data);
            }
        }

        public static void DeserializeFromXMLStream<T>(Stream streamXML, XmlReaderSettings xrs, out T data)
            where T : class
        {
            if (streamXML == null)
            {
                throw new ArgumentNullException("streamXML");
            }

            using (XmlReader reader = XmlReader.Create(streamXML, xrs))
            {
                DeserializeFromXMLReader<T>(reader, out data);
            }
        }

        /// <summary>
        /// All deserialization paths end here. The serializer is built for the static type T, and
        /// the reader must be positioned so that Deserialize can read T's root element.
        /// </summary>
        public static void DeserializeFromXMLReader<T>(XmlReader reader, out T data)
            where T : class
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            try
            {
                XmlSerializer xsrz = new XmlSerializer(typeof(T));
                object deserialized = xsrz.Deserialize(reader);
                // A null result from the serializer, or an object that is not a T, raises the
                // localized type error. That error is then rewrapped by the catch below like any
                // other failure.
                T newData = deserialized as T;
                if (newData == null)
                {
                    throw new ApplicationException(string.Format(Localizable.ErrDeserializeDataTypeX,
                        typeof(T).Name));
                }
                data = newData;
            }
            catch (Exception e)
            {
                // Every failure, including schema errors thrown by ValidationEventHandler, becomes
                // a single ApplicationException. Its message is the outer message, then the inner
                // message in brackets on its own line, then "Processing " and the reader's
                // BaseURI. The original exception is kept as the inner exception.
                StringBuilder sb = new StringBuilder(e.Message);
                if (e.InnerException != null)
                {
                    sb.Append("\n[");
                    sb.Append(e.InnerException.Message);
                    sb.Append("]\n");
                }
                sb.Append("Processing " + reader.BaseURI);
                throw new ApplicationException(sb.ToString(), e);
            }
        }

        /// <summary>
        /// Writes data as XML using the same wrapping as reading, but without a source name,
        /// because a writer has no BaseURI. The caller owns the writer and its lifetime.
        /// </summary>
        public static void SerializeToXMLWriter<T>(XmlWriter writer, T data)
            where T : class
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            try
            {
                XmlSerializer xsrz = new XmlSerializer(typeof(T));
                xsrz.Serialize(writer, data);
            }
            catch (Exception e)
            {
                StringBuilder sb = new StringBuilder(e.Message);
                if (e.InnerException != null)
                {
                    sb.Append("\n[");
                    sb.Append(e.InnerException.Message);
                    sb.Append("]\n");
                }
                throw new ApplicationException(sb.ToString(), e);
            }
        }
        #endregion Basic Deserializing

        #region XSD support

        public static void PrepareXmlSettingsForSchemaValidation(XmlReaderSettings xrs)
        {
            if (xrs == null)
            {
                throw new ArgumentNullException("xrs");
            }

            // With ValidationType.Schema the reader checks content against xrs.Schemas. The
            // handler is attached with +=, so calling this twice on the same settings attaches it
            // twice.
            xrs.ValidationType = System.Xml.ValidationType.Schema;
            xrs.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandler);
        }

        /// <summary>
        /// Errors throw and stop reading at the first one; warnings are ignored. This handler also
        /// receives errors from reading a schema in AddSchemaToXmlSettings.
        /// </summary>
        private static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    throw new ApplicationException(e.Message, e.Exception);
                case XmlSeverityType.Warning:
                    break;
            }
        }

        /// <summary>
        /// Does nothing for a null or unreadable stream; xrs must be non-null whenever a readable
        /// stream is passed.
        /// </summary>
        public static void AddSchemaToXmlSettings(XmlReaderSettings xrs, Stream streamXSD)
        {
            if (streamXSD != null && streamXSD.CanRead)
            {
                // A malformed schema raises an ApplicationException through ValidationEventHandler
                // before any data is read.
                XmlSchema schema = XmlSchema.Read(streamXSD, ValidationEventHandler);
                xrs.Schemas.Add(schema);
            }
        }
        #endregion XSD support

        #region Load Controller/Module Images
        /// <summary>
        /// Returns a frozen image for an absolute path, or null when it cannot be loaded. Cache
        /// hits are served on any thread, but a miss needs a WPF Application, because decoding runs
        /// on its dispatcher.
        /// </summary>
        private static BitmapImage LoadImageCore(string imagePath)
        {
            BitmapImage result = null;
            lock (imagesCache)
            {
                if (imagesCache.ContainsKey(imagePath))
                {
                    result = imagesCache[imagePath];
                }
            }
            // Only images with non-zero dimensions are reused. The lock is released before
            // decoding, so two threads missing at the same moment may both decode the image, and
            // the last one to finish overwrites the cache entry.
            if (result != null && result.PixelWidth != 0 && result.PixelHeight != 0)
            {
                return result;
            }
            // Without a running WPF application there is no dispatcher, so uncached images return
            // null.
            if (Application.Current == null)
                return null;
            // The lambda assigns the captured result. A missing file or a decode failure is
            // swallowed, so callers see null and can fall back to another image.
            Action act = () =>
            {
                try
                {
                    if (!File.Exists(imagePath))
                    {
                        throw new ApplicationException(string.Format("File not found: {0}", imagePath));
                    }

                    result = new BitmapImage(new Uri(imagePath,
                        UriKind.Absolute));
                    if (result.PixelHeight == 0 || result.PixelWidth == 0)
                        throw new ApplicationException(string.Format("Zero sized image: {0}", imagePath));
                    // Freezing makes the image readable from threads other than the dispatcher
                    // thread that created it. That allows it to be returned to background callers
                    // and shared through the cache.
                    result.Freeze();
                    lock (imagesCache)
                    {
                        // Only images that decoded with non-zero width and height reach the cache.
                        imagesCache[imagePath] = result;
                    }
                }
                catch (Exception)
                {
                }
            };
            var dispatcher = Application.Current.Dispatcher;
            // The lambda runs directly when already on the dispatcher thread. From any other
            // thread, Invoke blocks until it finishes, so result is settled before it is returned.
            if (dispatcher.Thread == Thread.CurrentThread)
            {
                act();
            }
            else
            {
                dispatcher.Invoke(act);
            }
            return result;

        }
        /// <summary>
        /// Product ID 7 loads Images\Hardware\Controller_7.png. An ID of 0 or below, or a failed
        /// load, falls back to the unknown-controller image.
        /// </summary>
        public static BitmapImage LoadControllerImage(int controllerProductID)
        {
            BitmapImage result = controllerProductID > 0 ? LoadImageCore(string.Format(@"{0}\Controller_{1}.png",
                ParameterRepository.FullHardwareImagesFolder, controllerProductID)) : null;
            if (result == null)
            {
                result = LoadUnknownControllerImage();
            }
            return result;
        }

        public static BitmapImage LoadUnknownControllerImage()
        {
            return LoadImageCore(ParameterRepository.UnknownControllerImagePath);
        }

        /// <summary>
        /// First tries module_&lt;moduleID&gt;.png, then
        /// module_unknown_&lt;controllerProductID&gt;.png, with "_big" before ".png" when bigImage
        /// is set. For module 21 on controller 5 with bigImage, that is module_21_big.png, then
        /// module_unknown_5_big.png. May still return null.
        /// </summary>
        public static BitmapImage LoadControllerModuleImage(int controllerProductID, int moduleID, bool bigImage)
        {
            BitmapImage result = LoadImageCore(Path.Combine(FullModulesImageFolder,
                string.Format(bigImage ? "module_{0}_big.png" : "module_{0}.png", moduleID)));

            if (result == null)
            {
                result = LoadImageCore(Path.Combine(FullModulesImageFolder,
                    string.Format(bigImage ? "module_unknown_{0}_big.png" : "module_unknown_{0}.png", controllerProductID)));

            }
            return result;
        }

        /// <summary>
        /// No fallback: returns null when module_dummy_&lt;id&gt;.png (or its _big form) is
        /// missing.
        /// </summary>
        public static BitmapImage LoadControllerDummyMountImage(int controllerProductID, bool bigImage)
        {
            return LoadImageCore(Path.Combine(FullModulesImageFolder,
                    string.Format(bigImage ? "module_dummy_{0}_big.png" : "module_dummy_{0}.png", controllerProductID)));
        }

        /// <summary>
        /// No fallback: returns null when module_controller_&lt;id&gt;.png (or its _big form) is
        /// missing.
        /// </summary>
        public static BitmapImage LoadControllerMountImage(int controllerProductID, bool bigImage)
        {
            return LoadImageCore(Path.Combine(FullModulesImageFolder,
                    string.Format(bigImage ? "module_controller_{0}_big.png" : "module_controller_{0}.png", controllerProductID)));

        }
        #endregion Load Controller/Module Images

        #region Merge
        /// <summary>
        /// The target is changed to contain the information of both.
        /// All items from the source are added.
        /// </summary>
        public static void Merge<T>(this T source, T target)
            where T : class
        {
            // Uses the static type T, not the runtime type, to find properties. The change count
            // from the private overload is discarded here.
            Merge(typeof(T), source, target);
        }
        /// <summary>
        /// Returns the number of changes made to target and to nested objects. Only a property X
        /// that has a public bool companion named XSpecified marked XmlIgnore takes part; all other
        /// properties are never copied.
        /// </summary>
        private static int Merge(Type type, object source, object target)
        {
            int nChanges = 0;
            var properties = type.GetProperties();
            // The 9 removed characters are the length of "Specified", so "SpeedSpecified" pairs
            // with "Speed".
            var propsMainToSpecified = properties
                .Where(p => p.Name.EndsWith("Specified")
                            && p.PropertyType == typeof(bool)
                            && p.GetCustomAttributes(typeof(XmlIgnoreAttribute), false).Any())
                .Select(p => new { PropInfo = p, BasePropName = p.Name.Remove(p.Name.Length - 9) });
            var mergeProps = from p in properties
                             join ps in propsMainToSpecified
                             on p.Name equals ps.BasePropName
                             select new { Prop = p, PropSpec = ps.PropInfo };
            foreach (var item in mergeProps)
            {
                PropertyInfo prop, propSpec;
                prop = item.Prop;
                propSpec = item.PropSpec;
                // A source value is considered only when its Specified flag is true and the value
                // is not null.
                if ((bool)propSpec.GetValue(source, null))
                {
                    object sourceValue = prop.GetValue(source, null);
                    if (sourceValue != null)
                    {
                        object targetValue = prop.GetValue(target, null);
                        // An equal value only marks the target as specified and does not count as
                        // a change.
                        if (sourceValue.Equals(targetValue))
                        {
                            propSpec.SetValue(target, BoxedBool.True, null);
                        }
                        else
                        {
                            // A missing target value takes the source reference as it is.
                            if (targetValue == null)
                            {
                                SetTargetValue(prop, propSpec, target, sourceValue);
                                nChanges++;
                            }
                            else
                            {
                                Type propType = prop.PropertyType;
                                // IsSimpleValue covers primitives and string, whose source value
                                // simply overwrites the target.
                                if (propType.IsSimpleValue())
                                {
                                    SetTargetValue(prop, propSpec, target, sourceValue);
                                    nChanges++;
                                }
                                else if (propType.IsArray)
                                {
                                    var sourceArr = sourceValue as Array; // source could be a multidimensional array
                                    var targetArr = targetValue as Array; // target could be a multidimensional array
                                    Type arrElementType = propType.GetElementType();
                                    if (arrElementType.IsSimpleValue())
                                    {
                                        // Union keeps the target elements first, then the new
                                        // source elements. Target {1,2} and source {2,3} give
                                        // {1,2,3}. This always counts as one change, even when
                                        // nothing is new.
                                        var mergedItems = targetArr.OfType<object>().Union(sourceArr.OfType<object>()).Distinct().ToArray();
                                        Array merged = Array.CreateInstance(arrElementType, mergedItems.Length);
                                        mergedItems.CopyTo(merged, 0);
                                        SetTargetValue(prop, propSpec, target, merged);
                                        nChanges++;
                                    }
                                    else if (arrElementType.IsArray) // no complex matching for multidimensional arrays (annoying...)
                                    {
                                    }
                                    else // complex value
                                    {
                                        // Key properties are looked up on the declared element
                                        // type, so the attribute must sit on that type's
                                        // properties.
                                        var keyProps = arrElementType.GetProperties().Where(pi => pi.GetCustomAttributes(typeof(KeyAttribute), false).Any());
                                        var keyPropCount = keyProps.Count();
                                        if (keyPropCount > 0) // matching by keys
                                        {
                                            ArrayList itemsNotMatching = new ArrayList();
                                            // Starts as a copy of the source array. Each source
                                            // slot that finds a matching target element is then
                                            // replaced by that target element, after the source
                                            // element has been merged into it.
                                            Array resultArr = (Array)sourceArr.Clone();
                                            foreach (var targetElement in targetArr)
                                            {
                                                // Lazy sequence, re-evaluated for each comparison.
                                                // SequenceEqual compares the boxed key values with
                                                // Equals.
                                                var targetKeys = keyProps.Select(pi => pi.GetValue(targetElement, null));
                                                object matchingSourceElement = null;
                                                int sourceIndex = 0;
                                                foreach (var sourceElement in sourceArr)
                                                {
                                                    var sourceKeys = keyProps.Select(pi => pi.GetValue(sourceElement, null));
                                                    if (Enumerable.SequenceEqual(targetKeys, sourceKeys))
                                                    {
                                                        // Only the first source element with equal keys is
                                                        // merged into the target element; the search then
                                                        // stops.
                                                        nChanges += Merge(arrElementType, sourceElement, targetElement);
                                                        resultArr.SetValue(targetElement, sourceIndex);
                                                        matchingSourceElement = sourceElement;
                                                        break;
                                                    }
                                                    sourceIndex++;
                                                }
                                                if (matchingSourceElement == null)
                                                {
                                                    // Target elements with no key match are kept aside,
                                                    // to be appended after the source elements.
                                                    itemsNotMatching.Add(targetElement);
                                                }
                                            }

                                            // append the target items without a matching source item to the source items
                                            if (itemsNotMatching.Count > 0)
                                            {
                                                // The result is every source element followed by
                                                // target elements with no matching source element.
                                                // For example, source keys {A,B} and target keys
                                                // {B,C} give {A,B,C}. Here B is the target element,
                                                // which had the source B merged into it.
                                                Array merged = Array.CreateInstance(arrElementType, sourceArr.Length + itemsNotMatching.Count);
                                                resultArr.CopyTo(merged, 0);
                                                itemsNotMatching.CopyTo(merged, sourceArr.Length);
                                                // Each appended target element counts as one change.
                                                nChanges += itemsNotMatching.Count;
                                                SetTargetValue(prop, propSpec, target, merged);
                                            }
                                            else
                                            {
                                                // When every target element matched, a copy of the
                                                // source array holding the merged target elements
                                                // becomes the target value.
                                                SetTargetValue(prop, propSpec, target, resultArr);
                                            }
                                        }
                                        else // simple union
                                        {
                                            // Without key properties, elements are deduplicated
                                            // with Equals. For element types that do not override
                                            // it, this compares references, so two distinct
                                            // objects with equal contents both remain.
                                            var mergedItems = targetArr.OfType<object>().Union(sourceArr.OfType<object>()).Distinct().ToArray();
                                            Array merged = Array.CreateInstance(arrElementType, mergedItems.Length);
                                            mergedItems.CopyTo(merged, 0);
                                            SetTargetValue(prop, propSpec, target, merged);
                                            nChanges++;
                                        }
                                    }
                                }
                                else
                                {
                                    // A nested complex value is merged recursively into the
                                    // existing target object, using the property's declared type.
                                    // The target's Specified flag is left as it was.
                                    nChanges += Merge(propType, sourceValue, targetValue);
                                }

                            }
                        }
                    }
                }
            }

            return nChanges;
        }

        static Type _typeofString = typeof(string);
        private static bool IsSimpleValue(this Type type)
        {
            // Enums, decimal and DateTime are not primitive, so they do not count as simple here.
            return type.IsPrimitive || type == _typeofString;
        }

        /// <summary>
        /// Sets the value and its Specified flag together, so the target records the value as
        /// present.
        /// </summary>
        private static void SetTargetValue(PropertyInfo prop, PropertyInfo propSpec, object target, object newValue)
        {
            prop.SetValue(target, newValue, null);
            propSpec.SetValue(target, BoxedBool.True, null);
        }


        #endregion Merge
    }
}
