using System;

namespace Utils
{
    /// <summary>
    /// SQLite table of a class, read by Tools.SqliteHelper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
