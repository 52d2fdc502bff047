using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Indicates that a method or array defined in a class should not be cloned when the array or array containing the method 
/// is part of a value type whose cloned instance is later initialized.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1813:AvoidUnsealedAttributes",    Justification = "Used with reflection")]
[AttributeUsage(AttributeTargets.Method|AttributeTargets.Field)]
[CSToJavaExclude]
internal sealed class CSToJavaLeaveValueTypeArrayContentsUninitialized : Attribute
{        
    /// <summary>
    /// Initializes a new instance of the <see cref="CSToJavaLeaveValueTypeArrayContentsUninitialized"/> class.
    /// </summary>
    public CSToJavaLeaveValueTypeArrayContentsUninitialized() : base()
    {
    }
}
