// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Names a module that must be loaded before the marked one.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(Type moduleType)
        {
        }
    }
}
