// Stand-in for System.Runtime.Loader, which Mono lacks: the netstandard2.0 Microsoft.Data.SqlClient that runs
// under Mono hooks AssemblyLoadContext when it starts. Mono never unloads the program, so no event ever fires.
using System.Reflection;

namespace System.Runtime.Loader
{
    public class AssemblyLoadContext
    {
        public static AssemblyLoadContext Default { get; } = new AssemblyLoadContext();

        public static AssemblyLoadContext GetLoadContext(Assembly assembly) => Default;

        public event Func<AssemblyLoadContext, AssemblyName, Assembly> Resolving { add { } remove { } }

        public event Action<AssemblyLoadContext> Unloading { add { } remove { } }

        public Assembly LoadFromAssemblyPath(string assemblyPath) => Assembly.LoadFrom(assemblyPath);
    }
}
