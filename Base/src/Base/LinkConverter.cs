/*
 * Turns links stored as long database keys into item names for property grids and back, offering
 * the names of one collection as a fixed dropdown. Each derived converter binds Collection to one
 * collection of the DB.Get() singleton and fills a key-to-name cache and a name list from it. It
 * then subscribes to the collection so that any change rebuilds both. A Yes/No boolean converter
 * sits alongside for showing flags as words.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Base
{
    // Some preparation code for validation of combobox, textbox etc
    public class LinkConverterBase<T> : StringConverter where T : DBItemBase, new()
    {
        /// <summary>
        /// Item names in collection order, as offered in the dropdown; rebuilt together with
        /// KeyValuePairs.
        /// </summary>
        protected StandardValuesCollection Values;
        protected Dictionary<long, string> KeyValuePairs;
        protected DBCollectionBase<T> Collection;

        /// <summary>
        /// Rebuilds the whole cache on any change and ignores the event arguments.
        /// </summary>
        public void Collection_mDBCollectionChangedEvent(DBCollectionBase<T> sender, DBCollectionBase<T>.DBCollectionChangedEventArgs e)
        {
            UpdateLocalStorage();
        }

        private long FindKeyByValue(string value)
        {
            // A linear search: with duplicate names the first pair met in enumeration wins, and an
            // unknown name gives 0.
            foreach (KeyValuePair<long, string> pair in KeyValuePairs)
                if (pair.Value == value)
                    return pair.Key;

            return 0;
        }
        
        protected void UpdateLocalStorage()
        {
            List<string> valueList = new List<string>();

            // New objects are built instead of clearing the old ones, and a key that appears twice
            // in Collection makes Add throw.
            KeyValuePairs = new Dictionary<long, string>();
            foreach (T lItemBase in Collection)
            {
                valueList.Add(lItemBase.Name);
                KeyValuePairs.Add(lItemBase.Key, lItemBase.Name);
            }
            Values = new StandardValuesCollection(valueList);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive means the grid only lets the user pick one of the listed names, not type
            // free text.
            return true;
        }
        
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return Values;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if ((value is string) && (destinationType == typeof(long)))
                return FindKeyByValue((string)value);

            // A key that is absent from the cache throws KeyNotFoundException, unlike the name
            // direction, which falls back to 0.
            if ((value is long) && (destinationType == typeof(string)))
                return KeyValuePairs[(long)value];

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Same mapping as ConvertTo: a name becomes its key and a key becomes its name, so
            // both directions go through the cache.
            if (value is string)
                return FindKeyByValue((string)value);

            if (value is long)
                return KeyValuePairs[(long)value];
            
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class UserLinkConverter : LinkConverterBase<DBUserItem>
    {
        public UserLinkConverter()
        {
            // Collection must be set before UpdateLocalStorage enumerates it, and subscribing
            // afterwards keeps the cache in step with later changes.
            Collection = DB.Get().UserCollection;
            UpdateLocalStorage();
            Collection.DBCollectionChanged += new DBCollectionBase<DBUserItem>.DBCollectionChangedEvent(Collection_mDBCollectionChangedEvent);
        }
    };

    public class DomainLinkConverter : LinkConverterBase<DBDomainItem>
    {
        public DomainLinkConverter()
        {
            // Same three steps as UserLinkConverter, bound to the domain collection; the remaining
            // converters follow the same pattern.
            Collection = DB.Get().DomainCollection;
            UpdateLocalStorage();
            Collection.DBCollectionChanged += new DBCollectionBase<DBDomainItem>.DBCollectionChangedEvent(Collection_mDBCollectionChangedEvent);
        }
    };

    public class TestDescriptionLinkConverter : LinkConverterBase<DBTestDescription>
    {
        public TestDescriptionLinkConverter()
        {
            Collection = DB.Get().TestDescriptionCollection;
            UpdateLocalStorage();
            Collection.DBCollectionChanged += new DBCollectionBase<DBTestDescription>.DBCollectionChangedEvent(Collection_mDBCollectionChangedEvent);
        }
    };

    public class RepRunLinkConverter : LinkConverterBase<DBRepRun>
    {
        public RepRunLinkConverter()
        {
            Collection = DB.Get().RepRunCollection;
            UpdateLocalStorage();
            Collection.DBCollectionChanged += new DBCollectionBase<DBRepRun>.DBCollectionChangedEvent(Collection_mDBCollectionChangedEvent);
        }
    };

    public class DatasetLinkConverter : LinkConverterBase<DBDataset>
    {
        public DatasetLinkConverter()
        {
            Collection = DB.Get().DatasetCollection;
            UpdateLocalStorage();
            Collection.DBCollectionChanged += new DBCollectionBase<DBDataset>.DBCollectionChangedEvent(Collection_mDBCollectionChangedEvent);
        }
    };
    
    public class SystemLinkConverter : LinkConverterBase<DBSystemItem>
    {
        public SystemLinkConverter()
        {
            Collection = DB.Get().SystemCollection;
            UpdateLocalStorage();
            Collection.DBCollectionChanged += new DBCollectionBase<DBSystemItem>.DBCollectionChangedEvent(Collection_mDBCollectionChangedEvent);
        }
    };

    public class ProjectLinkConverter : LinkConverterBase<DBProjectItem>
    {
        public ProjectLinkConverter()
        {
            Collection = DB.Get().ProjectCollection;
            UpdateLocalStorage();
            Collection.DBCollectionChanged += new DBCollectionBase<DBProjectItem>.DBCollectionChangedEvent(Collection_mDBCollectionChangedEvent);
        }
    };

    // This is nothing but the Boolean converter, but converts "Yes" to true and "No" to false.
    public class BooleanYesNoConverter : BooleanConverter
    {
        public BooleanYesNoConverter() : base() { }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Only the exact, case-sensitive "Yes" gives true; "yes", an empty string or any other
            // text gives false.
            if ((value is string) && (destinationType == typeof(bool)))
                return ((string)value).Equals("Yes");
            
            // false is shown as "No" and true as "Yes".
            if ((value is bool) && (destinationType == typeof(string)))
                return (((bool)value) == false) ? "No" : "Yes";

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Mirrors ConvertTo, so strings and bools map the same way in either direction; other
            // types go to BooleanConverter.
            if (value is string)
                return ((string)value).Equals("Yes");

            if (value is bool)
                return (((bool)value) == false) ? "No" : "Yes";

            return base.ConvertFrom(context, culture, value);
        }
    }
}
