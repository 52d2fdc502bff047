using System;
using VALLELOR.Foundation;

#region CoverageExcludeAttribute
/// <summary>
/// Indicates that a method or constructor should be excluded from unit test coverage reports.
/// </summary>
/// <remarks>
/// <para>
/// This attribute should be specified on methods defined in interface assemblies only. By the very nature of
/// interfaces having constituent methods defined without implementation or coverage support, such interfaces
/// in .NET cannot be reported as covered automatically by any means other than specifying this attribute. With this
/// attribute specified, coverage tools should consider the interface having received complete coverage.
/// </para>
/// </remarks>
[CSToJavaExclude]
[CoverageExclude]
internal sealed class CoverageExcludeAttribute : Attribute
{
}
#endregion CoverageExcludeAttribute
