/*
 * Reads an enum value's label through reflection, using the field that ToString names. A combined
 * flags value or an undefined number has no such field, so it falls back to its ToString text,
 * such as "5".
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Selnotec.ERP.Common
{
    /// <summary>
    /// 枚举帮助类
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 枚举值的 Description 特性，没有时返回枚举名
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                {
                    return attribute.Description;
                }
            }
            return name;
        }
    }
}
