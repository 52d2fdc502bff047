using System;

/// <summary>
/// Marks code that is excluded from code coverage analysis.
/// </summary>
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CoverageExcludeAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CoverageExcludeAttribute"/> class.
    /// </summary>
    public CoverageExcludeAttribute()
    {
    }
}
