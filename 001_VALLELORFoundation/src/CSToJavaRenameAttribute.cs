using System;

/// <summary>Defines the rename algorithm for csToJava</summary>
[CSToJavaExclude]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | 
    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface)]
[CoverageExclude]
internal sealed class CSToJavaRenameAttribute : Attribute
{
    /// <summary>
    /// Gets and sets the new Java csToName
    /// </summary>
    public string NewName { get; set; }
    /// <summary>
    /// Gets and sets the comment attached to the change in csToName.
    /// </summary>
    public string Comment { get; set; }

    /// <summary>
    /// Creates an instance
    /// </summary>
    public CSToJavaRenameAttribute(string newName)
    {
        // Comment is not set by this constructor. It is set only by naming it when the attribute
        // is applied.
        NewName = newName;
    }
}
