using System;

namespace Utils
{
    /// <summary>
    /// SQLite column of a property, read by Tools.SqliteHelper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
