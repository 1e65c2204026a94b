using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>An integer MC_CONFIG parameter indexed by slot and slave, read and printed like TypedMCConfigParameter_Integer.</summary>
    public class TypedMCConfigParameter_IntegerArray : TypedMCConfigParameter_Array<Int32>
    {
        /// <summary>
        /// Affects only printing; parsing accepts the same text either way.
        /// </summary>
        readonly bool _printInHex;

        public TypedMCConfigParameter_IntegerArray(String parameterName, int slot, int slave, Int32 fallbackValue, ParameterValuesProvider parameters, bool printInHex, bool isEnumerated)
            : base(parameterName, slot, slave, fallbackValue, parameters, isEnumerated)
        {
            _printInHex = printInHex;
        }

        /// <summary>
        /// Uses TypedMCConfigParameter_Integer's parsing and printing, so array entries read and
        /// write text exactly like a plain integer parameter.
        /// </summary>
        public override bool ParseValue(string valueToParse, out int parsedValue)
        {
            return TypedMCConfigParameter_Integer.ParseIntValue(valueToParse, out parsedValue);
        }

        public override String PrintValue(Int32 value)
        {
            return TypedMCConfigParameter_Integer.PrintIntValue(value, _printInHex);
        }

        /// <summary>
        /// Plain value equality; hex and decimal text of the same number compare equal once parsed.
        /// </summary>
        public override bool CompareValues(int value1, int value2)
        {
            return value1 == value2;
        }
    }

    /// <summary>An integer MC_CONFIG parameter with an indexed modifier (such as AXIS(n)), read and printed like TypedMCConfigParameter_Integer.</summary>
    public class TypedMCConfigParameter_IntegerWithModifier : TypedMCConfigParameter_WithModifier<Int32>
    {
        readonly bool _printInHex;

        public TypedMCConfigParameter_IntegerWithModifier(String parameterName, String modifierName, int modifier, Int32 fallbackValue, ParameterValuesProvider parameters, bool printInHex, bool isEnumerated)
            : base(parameterName, modifierName, modifier, fallbackValue, parameters, isEnumerated)
        {
            _printInHex = printInHex;
        }

        /// <summary>
        /// Same parsing and printing as TypedMCConfigParameter_Integer, so the modifier does not
        /// change how the value is written.
        /// </summary>
        public override bool ParseValue(string valueToParse, out int parsedValue)
        {
            return TypedMCConfigParameter_Integer.ParseIntValue(valueToParse, out parsedValue);
        }

        public override String PrintValue(Int32 value)
        {
            return TypedMCConfigParameter_Integer.PrintIntValue(value, _printInHex);
        }

        public override bool CompareValues(int value1, int value2)
        {
            return value1 == value2;
        }
    }
}
