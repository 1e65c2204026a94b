using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Jalvador.CommunicationsLibrary;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Controller extended methods
    /// </summary>
    public static class ControllerExtensions
    {
        /// <summary>
        /// Evaluate if a controller supports the suppled feature
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="featureName"></param>
        /// <returns></returns>
        public static bool SupportsFeature(this IController controller, string featureName)
        {
            return FeaturesHelper.IsFeatureSupported(featureName, controller.FirmwareVersion);
        }

        /// <summary>
        /// Evaluate if a controller supports a specific IEC61131 function
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public static bool SupportsIECFunction(this IController controller, string functionName)
        {
            // With no static data loaded, no function is reported as supported.
            if (controller.StaticData == null)
                return false;
            // When static data exists but has no IEC61131 section, every function counts as
            // supported.
            if (controller.StaticData.IEC61131 == null)
                return true;
            foreach (iec61131Function_t function in controller.StaticData.IEC61131.Functions)
            {
                // The comparison is ordinal-free but case-sensitive, using culture-sensitive
                // String.Compare. Names must match exactly in case.
                if (String.Compare(function.Name, functionName) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieve the controller's device's IO
        /// </summary>
        /// <param name="device"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static IEnumerable<IIOLine> GetDeviceIO(this IIntelligentIODevice device, IEnumerable<IIOLine> input)
        {
            // Returns null rather than an empty list when either argument is null. Callers must
            // check for null.
            if (device == null || input == null)
            {
                return null;
            }
            List<IIOLine> retVal = new List<IIOLine>();
            foreach (IIOLine line in input)
            {
                if (device.OwnsIOLine(line))
                {
                    retVal.Add(line);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Get static data for specified controller object.
        /// </summary>
        /// <param name="controller">Controller to get static data for</param>
        /// <param name="timeoutMS">Timeout for any command required to obtain data. Use 0 for no timeout or -1 for default timeout</param>
        /// <returns>The static data object or null if no static data could be found</returns>
        public static controllerStaticData_t GetStaticData(this IController controller, int timeoutMS, out string error)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            // Data already on the controller is returned without any communication. The error is
            // set to null, the same as a success.
            if (controller.StaticData != null)
            {
                error = null;
                return controller.StaticData;
            }

            controllerStaticData_t staticData = null;
            string operationError = null;

            try
            {
                // Runs on a worker thread. The -1 argument is passed as the overall operation
                // timeout, while each command uses timeoutMS on its own.
                CancelableOperation.ExecuteInThread(delegate(TimeoutCommunicationsContext oc)
                {
                    SystemVariable.Info_t info = new SystemVariable.Info_t("CONTROL");

                    // The timeout is re-armed before each command, so each one gets the full
                    // timeoutMS rather than sharing one budget.
                    oc.InitTimeout(timeoutMS);

                    if (!SystemVariable.ExecuteGet(controller.CommandQueue, info, null, 0, oc))
                    {
                        operationError = oc.Error.ErrorString;
                        return;
                    }

                    int productID;
                    if (!int.TryParse(info.value, out productID))
                    {
                        operationError = Localizable.ErrParseData;
                        return;
                    }

                    // Only the last three digits are kept as the product ID, so 1464 becomes 464.
                    productID %= 1000;

                    SystemVariable.Info_t versionInfo = new SystemVariable.Info_t("VERSION");

                    oc.InitTimeout(timeoutMS);

                    if (!SystemVariable.ExecuteGet(controller.CommandQueue, versionInfo, null, oc))
                    {
                        operationError = oc.Error.ErrorString;
                        return;
                    }

                    double firmwareVersion;
                    // Invariant culture with a decimal point, signs and surrounding spaces
                    // allowed. Exponents and thousands separators make the parse fail.
                    if (!double.TryParse(versionInfo.value,
                        NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture, out firmwareVersion))
                    {
                        operationError = Localizable.ErrParseData;
                        return;
                    }

                    ParameterRepository.LoadControllerParameters(productID, firmwareVersion, out staticData);
                    // Failure to find data is reported through error, and staticData stays null.
                    if (staticData == null)
                    {
                        operationError = string.Format(Localizable.ErrNoDataForControllerXVersionYAvailable, productID, firmwareVersion);
                        return;
                    }
                },
                new TimeoutCommunicationsContext(), -1);
            }
            catch (Exception ex)
            {
                // Any exception, including a cancellation, becomes the error text instead of
                // propagating.
                operationError = ex.Message;
            }

            // On success error is null. On any failure the returned staticData is null and error
            // explains why.
            error = operationError;
            return staticData;
        }

        /// <summary>
        /// Stores a security code and feature enable code on the controller under the given key
        /// type; throws when the controller does not accept them.
        /// </summary>
        public static void SetSecurityCode(this IController controller, string securityCode, string featureEnableCode, PROJECT_ENCRYPTION.KeyType_t keyType)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            bool done = CancelableOperation.ExecuteWithResultInThread(
                oc => PROJECT_ENCRYPTION.ExecuteSetEncryptionKey(controller.CommandQueue, keyType, featureEnableCode, securityCode, oc),
                new SimpleCommunicationsContext());
            if (!done)
                throw new ApplicationException(Localizable.StrAsynchronousOperationFailed_);
        }
    }
}
