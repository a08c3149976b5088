/*
 * Lets enum values be shown and entered through their Description attribute text, and reads
 * optional color and details attributes off enum fields. Each static helper finds the field named
 * by value.ToString() through reflection and takes only the first matching attribute, falling back
 * to a default when there is none. The converter keeps the enum type in mType and routes ConvertTo
 * and ConvertFrom through these helpers. For example, with a field [Description("Low speed")]
 * Slow, Slow converts to "Low speed", and either "Low speed" or "Slow" converts back to Slow.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Base
{
    public class EnumDescriptionOrColor : EnumConverter
    {
        /// <summary>
        /// The enum type given to the constructor; every lookup, standard value and string
        /// conversion in this class uses it.
        /// </summary>
        protected Type mType;

        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
                return value.ToString();

            return attributes[0].Description;
        }

        public static System.Drawing.KnownColor GetEnumColor(Enum value)
        {
            Base.ColorAttribute[] attributes = (ColorAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(ColorAttribute), false);
            // A field without a Color attribute gets Beige rather than an error.
            if (attributes.Length == 0)
                return System.Drawing.KnownColor.Beige;

            return attributes[0].Color;
        }

        public static string GetEnumDetails(Enum value)
        {
            Base.DetailsAttribute[] attributes = (DetailsAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DetailsAttribute), false);
            // Missing details give an empty string, so callers need no null check.
            if (attributes.Length == 0)
                return "";
            return attributes[0].Details;
        }

        public static string GetEnumDescription(Type value, string name)
        {
            // name must be a public field of value, since GetField returns null otherwise and the
            // chained call then fails.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetField(name).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
                return name;

            return attributes[0].Description;
        }

        public static object GetEnumValue(Type value, string description)
        {
            // The first field whose description or own name equals the text wins, and on each
            // field the description is compared before the name.
            foreach (FieldInfo lFieldInfo in value.GetFields())
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])lFieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    // Match actual description
                    if (attributes[0].Description == description)
                        return lFieldInfo.GetValue(lFieldInfo.Name);
                }
                // If no description found, can still match by enum name
                if (lFieldInfo.Name == description)
                    return lFieldInfo.GetValue(lFieldInfo.Name);
            }

            // With no match, the input string itself comes back rather than an enum value.
            return description;
        }

        public EnumDescriptionOrColor(Type type)
            : base(type.GetType())
        {
            mType = type;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The values are built from mType once and reused on later calls.
            if (this.Values == null)
            {
                Array values = Enum.GetValues(mType);
                this.Values = new StandardValuesCollection(values);
            }

            return Values;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if ((value is Enum) && (destinationType == typeof(string)))
                return GetEnumDescription((Enum)value);

            // A string here is taken as a field name of mType and is turned into that field's
            // description.
            if ((value is string) && (destinationType == typeof(string)))
                return GetEnumDescription(mType, (string)value);

            if ((value is Enum) && (destinationType == typeof(System.Drawing.KnownColor)))
                return GetEnumColor((Enum)value);

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return GetEnumValue(mType, (string)value);

            if (value is Enum)
                return GetEnumDescription((Enum)value);

            return base.ConvertFrom(context, culture, value);
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ColorAttribute : Attribute
    {
        private System.Drawing.KnownColor _color;

        public ColorAttribute(System.Drawing.KnownColor inColor)
        {
            _color = inColor;
        }

        public System.Drawing.KnownColor Color
        {
            get { return _color; }
        }
    }

    public sealed class DetailsAttribute : Attribute
    {
        private string _details;

        public DetailsAttribute(string inDetails)
        {
            _details = inDetails;
        }

        public string Details
        {
            get { return _details; }
        }
    }
}
