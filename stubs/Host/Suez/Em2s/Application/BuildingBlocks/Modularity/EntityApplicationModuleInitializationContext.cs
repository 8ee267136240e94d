// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>Given to a module when the entity application initialises it.</summary>
    public class EntityApplicationModuleInitializationContext
    {
    }
}
