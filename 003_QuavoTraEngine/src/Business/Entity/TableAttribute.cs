using System;

namespace QuavoTra.Engine.Business.Entity
{
    /// <summary>
    /// Names the table that an entity class maps to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; private set; }
    }
}
