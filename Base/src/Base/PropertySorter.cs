namespace Base 
{
    using System;
    using System.ComponentModel;
    using System.Collections;

    /// <summary>
    /// This attribute is used to decorate Properties to order them in the property grid.
    /// An undecorated property is treated as order 0; properties with equal order are alphabetized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyOrderAttribute : System.Attribute
    {
        private int _order;
        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }
        public int Order { get { return _order; } }
    }

    public class PropertyOrderPair : System.IComparable
    {
        private int _order;
        private string _name;
        public string Name { get { return _name; } }
        public PropertyOrderPair(string name, int order) { _order = order; _name = name; }

        // IComparable Members
        public int CompareTo(object obj)
        {
            // Lower Order sorts first. For example, (B, 1) comes before (A, 2). obj must be a
            // PropertyOrderPair, or the cast throws.
            int objOrder = ((PropertyOrderPair)obj)._order;

            if (objOrder == _order)
            {
                string objName = ((PropertyOrderPair)obj)._name;
                // Equal orders fall back to String.Compare, which is culture-sensitive.
                return String.Compare(_name, objName);
            }

            return (objOrder > _order) ? -1 : 1;
        }
    }

    /// <summary>
    /// Exposes an object's properties as expandable and sorts them by PropertyOrderAttribute.
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        // base overloads
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // get the collection of properties
            PropertyDescriptorCollection proDescCol = TypeDescriptor.GetProperties(value, attributes);

            // create a working array
            ArrayList orderArrayList = new ArrayList();

            foreach (PropertyDescriptor pd in proDescCol)
            {
                // Undecorated properties get 0, so negative orders come before them and positive
                // orders after.
                Attribute attr = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attr != null)
                {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attr;
                    orderArrayList.Add(new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                {
                    orderArrayList.Add(new PropertyOrderPair(pd.Name, 0));
                }
            } // next pd

            // everything is now added to a sortable array list - sort it
            orderArrayList.Sort();

            // now create a string array from it
            ArrayList propertyOrderNameList = new ArrayList();
            foreach (PropertyOrderPair pop in orderArrayList)
                propertyOrderNameList.Add(pop.Name);

            // and sort the collection we were handed using our sorted string list
            return proDescCol.Sort((string[])propertyOrderNameList.ToArray(typeof(string)));
        } // GetProperties

    }
}
