using System;

/// <summary>
/// Names a base type, by its type name, for the Java translation of the marked type.
/// </summary>
[CSToJavaExclude]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = true)]
[CoverageExclude]
internal class CSToJavaExcludeBaseAttribute : Attribute
{
    /// <summary>
    /// Gets or sets the name of the base type.
    /// </summary>
    public string TypeName
    {
        get;
        set;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CSToJavaExcludeBaseAttribute" /> class.
    /// </summary>
    /// <param name="typeName">The name of the base type.</param>
    public CSToJavaExcludeBaseAttribute(string typeName)
    {
        // AllowMultiple lets one type carry several of these attributes, one per base type name.
        TypeName = typeName;
    }
}
