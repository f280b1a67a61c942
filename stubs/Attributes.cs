// Stand-in for the host tool's parts: the attributes its property grid reads. The Localizable...
// ones take their text from the named resources, so a standard PropertyGrid shows it too.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace torneTec.Visualization
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigureAttribute : Attribute
    {
        public ConfigureAttribute(bool configure)
        {
            Configure = configure;
        }

        public bool Configure { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class HelpIDAttribute : Attribute
    {
        public HelpIDAttribute(int helpID)
        {
            HelpID = helpID;
        }

        public int HelpID { get; }
    }

    internal static class LocalizedResources
    {
        public static string GetString(string resourceName, string baseName, string assemblyName)
        {
            return new ResourceManager(baseName, Assembly.Load(assemblyName)).GetString(resourceName);
        }
    }

    public class LocalizableCategoryAttribute : CategoryAttribute
    {
        private readonly string baseName;
        private readonly string assemblyName;

        public LocalizableCategoryAttribute(string resourceName, string baseName, string assemblyName, int order)
            : base(resourceName)
        {
            this.baseName = baseName;
            this.assemblyName = assemblyName;
            Order = order;
        }

        public int Order { get; }

        protected override string GetLocalizedString(string value)
        {
            return LocalizedResources.GetString(value, baseName, assemblyName);
        }
    }

    public class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizableDisplayNameAttribute(string resourceName, string baseName, string assemblyName)
            : base(LocalizedResources.GetString(resourceName, baseName, assemblyName))
        {
        }
    }

    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        public LocalizableDescriptionAttribute(string resourceName, string baseName, string assemblyName)
            : base(LocalizedResources.GetString(resourceName, baseName, assemblyName))
        {
        }
    }
}

namespace torneTec.Visualization.PropertyGrid
{
    public enum ExpandableStyle { Flat, Tree }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExpandableStyleAttribute : Attribute
    {
        public ExpandableStyleAttribute(ExpandableStyle style)
        {
            Style = style;
        }

        public ExpandableStyle Style { get; }
    }

    /// <summary>
    /// The property can be edited only while the named property of the same object has the value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependencyInvokeBindingAttribute : Attribute
    {
        public DependencyInvokeBindingAttribute(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; }

        public object Value { get; }
    }
}
