/*
 * Sets the column name that DbReader matches in place of the property name, plus an ImageEncode
 * value. Only one is allowed per property.
 */
using PelvoNia.EntityFramework.Models;

namespace PelvoNia.EntityFramework
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public ImageEncode ImageEncode { get; set; }
        /// <summary>
        /// With this constructor Name stays null.
        /// </summary>
        public ColumnAttribute()
        {
        }

        public ColumnAttribute(string name)
        {
            this.Name = name;
        }

        public ColumnAttribute(string name, ImageEncode imageEncode)
        {
            this.Name = name;
            this.ImageEncode = imageEncode;
        }

    }
}
