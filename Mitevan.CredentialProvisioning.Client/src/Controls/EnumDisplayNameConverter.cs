/*
 * One-way WPF converter that turns an enum value into display text. It tries a Display attribute
 * first, then a resource lookup, then the member name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace Mitevan.CredentialProvisioning.Client.Controls;

public class EnumDisplayNameConverter : IValueConverter
{
    /// <inheritdoc />
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }
        // Looks up the enum member whose name equals the value's text; a combined flags value such
        // as "A, B" matches no field and falls through to ToString.
        var field = value.GetType().GetField(value.ToString()!);
        if (field != null)
        {
            var attr = field.GetCustomAttribute<DisplayAttribute>();
            if (attr != null)
            {
                return attr.GetName();
            }
            if (parameter != null) 
            {
                // The converter parameter must be a Type, and its property named like the enum
                // member supplies the text: value Red with parameter typeof(R) returns R.Red as a
                // string. A property holding null yields null, not the member name.
                Type? type = parameter as Type;
                if(type != null)
                {
                    PropertyInfo? prop = type.GetProperty(field.Name);
                    if (prop != null )
                    {
                        return prop.GetValue(ResourceDiscovery)?.ToString();
                    }
                }
            }
        }
        return value.ToString();
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only the value-to-text direction is supported.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Object passed to the property getter; it may stay null when the properties on the parameter
    /// type are static.
    /// </summary>
    public object? ResourceDiscovery
    {
        get; set;
    }
}
