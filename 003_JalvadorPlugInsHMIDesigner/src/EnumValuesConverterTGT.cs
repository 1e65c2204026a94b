using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Supplies the values offered for an enum property, limited to the names the device's TGT
    /// lists for that enum type.
    /// </summary>
    public class EnumValuesConverterTGT : Jalvador.SharedLibrary.Singleton<EnumValuesConverterTGT>, IValueConverter
    {
        #region IValueConverter Memebers

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hmiItem = value as HMIPropertyItemDescriptor;
            // Binding.DoNothing leaves the target unchanged for non-enum properties.
            if (hmiItem == null || !hmiItem.Type.IsEnum)
                return Binding.DoNothing; // not an enum
            Jalvador.TGDLib.TGT tgt = hmiItem.Editor.__EditorComponent.EditorControl.TGTFilter.ParentTGT;
            if (tgt != null)
            {
                string enumTypeName = hmiItem.Type.FullName;
                // ReSharper disable once PossibleNullReferenceException
                Jalvador.TGDLib.EnumTypeDescriptor enumDesc = tgt.Enums.FirstOrDefault(en => string.CompareOrdinal(en.EnumTypeName, enumTypeName) == 0);
                if (enumDesc != null)
                {
                    // this is an enum property and  the TGT defines enum type that matches the property type
                    // so we need to build a subset of the enum values so that the ones that are not supported by the current device
                    // are not displayed in the combobox.
                    Array values = System.Enum.GetValues(hmiItem.Type);
                    // Compacts in place: i is the write slot, i + invalidsFound the read slot, and
                    // itemCount shrinks with each rejected value. Example: [A,B,C,D] with B
                    // unsupported leaves [A,C,D] in the first 3 slots and itemCount 3.
                    int invalidsFound = 0, itemCount = values.Length;
                    for (int i = 0; i < itemCount; )
                    {
                        var enumValue = values.GetValue(i + invalidsFound);
                        // Values are matched by name, via ToString, against the descriptor's list.
                        if (!enumDesc.EnumValues.Contains(enumValue.ToString()))
                        {
                            // orriginal enum array has this item, we need to move all the remaining items down for one spot
                            ++invalidsFound;
                            --itemCount;
                        }
                        else
                        {
                            if (invalidsFound != 0)
                            {
                                // move this item down to the empty location
                                values.SetValue(enumValue, i);
                            }
                            ++i;
                        }
                    }
                    // No value was rejected, so the array is unchanged.
                    if (itemCount == values.Length)
                        return values; // the orriginal enum values were all valid

                    // When the device supports none of the values, null is returned rather than an
                    // empty array.
                    if (itemCount == 0)
                        return null;

                    // The array is created with the enum type, so its elements keep that type.
                    Array val2 = Array.CreateInstance(hmiItem.Type, itemCount);
                    Array.Copy(values, val2, itemCount);
                    return val2;
                }
            }
            // Without a TGT or a matching descriptor, every value is offered.
            return Enum.GetValues(hmiItem.Type);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        #endregion
    }
}
