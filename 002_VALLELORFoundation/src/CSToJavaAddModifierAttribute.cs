using System;

#region CSToJavaAddModifierAttribute

/// <summary>
/// Adds the specified modifier to classes, methods, and properties that have the attribute applied in the generated Java code.
/// </summary>
/// <remarks>
/// This attribute only affects the Java conversion code generator and has no effect on C# compilation or 
/// execution.  It is most useful when it is necessary to add a keyword in the Java code, but not the
/// C# code.  If the modifier needs to be added in both languages, the keyword should be added normally
/// so that it shows up in both languages.
/// </remarks>
[AttributeUsage(AttributeTargets.Constructor |
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Method |
    AttributeTargets.Property |
    AttributeTargets.Interface,
    AllowMultiple = true)]
[CoverageExclude]
[CSToJavaExclude]
class CSToJavaAddModifierAttribute : Attribute
#pragma warning disable 1591
{
    /// <summary>
    /// Read by the Java code generator only; the C# build takes no action from it.
    /// </summary>
    public string Modifier { get; set; }

    /// <summary>
    /// AllowMultiple lets several modifiers be added to one target, one per attribute.
    /// </summary>
    public CSToJavaAddModifierAttribute(string modifier)
    {
        Modifier = modifier;
    }
}
#pragma warning restore 1591
#endregion
