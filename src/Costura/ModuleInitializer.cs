namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler mark a module initializer on net48, which does not define the attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Costura
{
    internal static class ModuleInitializer
    {
        /// <summary>
        /// Runs when the module loads, before any type from the embedded assemblies (the form's
        /// base type among them) is needed.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            AssemblyLoader.Attach();
        }
    }
}
