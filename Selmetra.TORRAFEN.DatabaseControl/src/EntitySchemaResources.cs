using System;
using System.Runtime.CompilerServices;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    /// <summary>
    /// Mono's System.Data.Entity carries none of the XML schemas (System.Data.Resources.*.xsd) that Entity
    /// Framework checks SelmetraDatabase.csdl, .ssdl and .msl against, so opening the model fails there.
    /// Those look-ups are handed to Entity Framework 6 (package EntityFramework), which holds the same schemas
    /// under the same names. On .NET Framework, System.Data.Entity has them and this is never asked.
    /// </summary>
    internal static class EntitySchemaResources
    {
        [ModuleInitializer]
        internal static void Register()
        {
            AppDomain.CurrentDomain.ResourceResolve += (sender, args) =>
                args.Name.StartsWith("System.Data.Resources.", StringComparison.Ordinal)
                && args.RequestingAssembly?.GetName().Name == "System.Data.Entity"
                    ? typeof(System.Data.Entity.DbContext).Assembly
                    : null;
        }
    }
}
