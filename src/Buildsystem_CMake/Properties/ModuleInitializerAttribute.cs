namespace System.Runtime.CompilerServices
{
    // net48 lacks this attribute, which C# needs for [ModuleInitializer]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
