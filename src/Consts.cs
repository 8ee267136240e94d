/*
 * Holds the data contract namespace shared by this assembly's types and builds a trace source
 * named after the Consts namespace.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using OndeoSystems.Em2s;

namespace BriraTra.Selnoren.Mohid
{
    [ExcludeFromCodeCoverage]
    static class Consts
    {
        public const string DataContractNamespace = "http://schemas.BriraTra.com/mohid/1.0.0";

        public static TraceSource Create() => TraceSourceExtensions.Create(typeof(Consts).Namespace!);
    }
}
