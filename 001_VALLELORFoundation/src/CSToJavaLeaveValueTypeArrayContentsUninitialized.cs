using System;

/// <summary>
/// This attribute applies to arrays of structures, where it is valuable not to dispose of the contents when setting elements equal to null (such as in Resize on a List).
/// When on a method, it applies to all the uses in that method.
/// When on a field, it applies to all the uses in the entire class containing that field. 
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field)]
[CSToJavaExclude]
internal sealed class CSToJavaLeaveValueTypeArrayContentsUninitialized : Attribute
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CSToJavaLeaveValueTypeArrayContentsUninitialized"/> class.
	/// </summary>
	public CSToJavaLeaveValueTypeArrayContentsUninitialized()
	{
	}
}
