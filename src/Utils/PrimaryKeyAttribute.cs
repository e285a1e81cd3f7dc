using System;

namespace Utils
{
    /// <summary>
    /// Marks a property as (part of) the primary key for Tools.SqliteHelper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class PrimaryKeyAttribute : Attribute
    {
    }
}
