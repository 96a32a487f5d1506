// Stand-in for the UniversalTypeConverter package (namespace TB.ComponentModel), which no registry here serves.
// Only the members that CoreMore calls: IsConvertibleTo and To, handing on to the framework's TypeDescriptor converters.
using System;
using System.ComponentModel;
using System.Globalization;

namespace TB.ComponentModel
{
    public static class UniversalTypeConverter
    {
        /// <summary>
        /// Можно ли привести значение к типу
        /// </summary>
        public static bool IsConvertibleTo(this object value, Type destinationType)
        {
            return TryConvert(value, destinationType, out _);
        }

        /// <summary>
        /// Привести значение к типу
        /// </summary>
        public static object To(this object value, Type destinationType)
        {
            if (!TryConvert(value, destinationType, out var result))
                throw new InvalidCastException($"{value} can't be converted to {destinationType}");

            return result;
        }

        private static bool TryConvert(object value, Type destinationType, out object result)
        {
            result = null;
            if (destinationType == null)
                return false;

            var underlyingType = Nullable.GetUnderlyingType(destinationType);
            if (value == null || (underlyingType != null && value is string text && text.Length == 0))
                return !destinationType.IsValueType || underlyingType != null;

            var type = underlyingType ?? destinationType;
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(type);
                var valueConverter = TypeDescriptor.GetConverter(value);
                if (converter.CanConvertFrom(value.GetType()))
                    result = converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                else if (valueConverter.CanConvertTo(type))
                    result = valueConverter.ConvertTo(null, CultureInfo.InvariantCulture, value, type);
                else
                    result = converter.ConvertFromInvariantString(value.ToString());

                return result != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
