// Stand-in for the property grid attributes of the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which
// no package serves: the order of the categories and the list of values a property may take, as
// the stand-in PropertyGrid reads them.
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    /// <summary>
    /// Place of a category in the grid: lower orders come first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class CategoryOrderAttribute : Attribute
    {
        /// <summary>
        /// Category name and its order.
        /// </summary>
        public CategoryOrderAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }

        /// <summary>
        /// Category name, as in [Category(...)].
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Place of the category.
        /// </summary>
        public int Order { get; }
    }

    /// <summary>
    /// The property is edited by picking from the values of an IItemsSource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ItemsSourceAttribute : Attribute
    {
        /// <summary>
        /// The IItemsSource type (with a parameterless constructor) that lists the values.
        /// </summary>
        public ItemsSourceAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// The IItemsSource type.
        /// </summary>
        public Type Type { get; }
    }

    /// <summary>
    /// Lists the values a property may take.
    /// </summary>
    public interface IItemsSource
    {
        /// <summary>
        /// The values with their display texts.
        /// </summary>
        ItemCollection GetValues();
    }

    /// <summary>
    /// A value with its display text.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// The value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The text shown for it.
        /// </summary>
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Values with their display texts: new ItemCollection { { value, "text" }, ... }.
    /// </summary>
    public class ItemCollection : List<Item>
    {
        /// <summary>
        /// Adds a value with its display text.
        /// </summary>
        public void Add(object value, string displayName)
        {
            Add(new Item { Value = value, DisplayName = displayName });
        }
    }
}
