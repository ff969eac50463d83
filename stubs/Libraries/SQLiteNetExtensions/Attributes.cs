// A stand-in of SQLiteNetExtensions.Attributes: relationship attributes read by the *WithChildren operations.
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>Relationship properties are not columns, so sqlite-net ignores them.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>The foreign key is the property of this class marked ForeignKey(typeof(destination)).</summary>
    public class OneToOneAttribute : RelationshipAttribute { }

    /// <summary>The foreign key is the property of this class marked ForeignKey(typeof(destination)).</summary>
    public class ManyToOneAttribute : RelationshipAttribute { }

    /// <summary>The foreign key is the property of the child class marked ForeignKey(typeof(this class)).</summary>
    public class OneToManyAttribute : RelationshipAttribute { }

    /// <summary>Linked through rows of the intermediate type, which holds a foreign key to each side.</summary>
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type pIntermediateType) { IntermediateType = pIntermediateType; }
        public Type IntermediateType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type pForeignType) { ForeignType = pForeignType; }
        public Type ForeignType { get; }
    }
}
