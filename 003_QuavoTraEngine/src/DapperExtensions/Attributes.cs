using System;

namespace DapperExtensions
{
    /// <summary>
    /// A key column; several properties of one class make a composite key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsKeyAttribute : Attribute { }

    /// <summary>
    /// A column written on insert and left out of every update.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsNoUpdateAttribute : Attribute { }

    /// <summary>
    /// A property that is no column of the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsReadAttribute : Attribute { }
}
