using System;
using System.ComponentModel;
using System.Reflection;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Reads the attributes placed on enum members: Description and the GUIText label key.
    /// </summary>
    public static class EnumHelper
    {
        private static T GetAttribute<T>(Enum value) where T : Attribute
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T));
        }

        /// <summary>The label of the member: its GUIText key looked up in the provider; the member name without one.</summary>
        public static string GetEnumText(Enum value, IStringProvider stringProvider)
        {
            var guiText = GetAttribute<GUITextAttribute>(value);
            if (guiText == null)
                return value.ToString();
            string text = stringProvider == null ? null : stringProvider.GetString(guiText.Text);
            return text ?? guiText.Text;
        }

        /// <summary>The member of enumType whose Description is the given text.</summary>
        public static object GetValueFromEnumDescription(Type enumType, string description)
        {
            foreach (Enum value in Enum.GetValues(enumType))
            {
                var attr = GetAttribute<DescriptionAttribute>(value);
                if (attr != null && attr.Description == description)
                    return value;
            }
            throw new ArgumentException("No " + enumType.Name + " member has the description " + description);
        }
    }
}
