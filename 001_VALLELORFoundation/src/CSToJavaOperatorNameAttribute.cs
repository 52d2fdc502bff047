/*
 * Attaches one name string to a method; the constructor stores it in Name.
 */
using System;
using System.Diagnostics.CodeAnalysis;


/// <summary>
/// Allowed only on methods, and at most once each, since AllowMultiple defaults to false.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
[CoverageExclude]
[CSToJavaExclude]
internal class CSToJavaOperatorNameAttribute : Attribute
{
   public String Name { get; set; }

   public CSToJavaOperatorNameAttribute(String name)
   {
      Name = name;
   }
}
