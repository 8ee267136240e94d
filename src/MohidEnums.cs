/*
 * Maps each supported MohidVariableType to a fixed text name; MohidDischargeProperty.MohidName
 * relies on it.
 */
namespace BriraTra.Selnoren.Mohid
{
    public static class MohidEnums
    {
        public static string GetMohidVariableName(MohidVariableType variableType)
        {
            switch (variableType)
            {
                case MohidVariableType.Salinity:
                    return "salinity";

                case MohidVariableType.Temperature:
                    return "temperature";

                case MohidVariableType.CohesiveSediments:
                    return "cohesive sediment";

                case MohidVariableType.EscherichiaColi:
                    return "escherichia coli";

                case MohidVariableType.FecalColiforms:
                    return "fecal coliforms";

                case MohidVariableType.T90EscherichiaColi:
                    return "T90 e.coli";

                case MohidVariableType.T90FecalColiforms:
                    // T90FecalColiforms maps to plain T90, while the Escherichia coli variant gets
                    // T90 e.coli, so the two names differ.
                    return "T90";

                case MohidVariableType.WaterLevel:
                    return "water level";

                case MohidVariableType.Velocity:
                    return "velocity";

                // Both particle counts map to Number, so a name cannot be turned back into a
                // single variable type.
                case MohidVariableType.NumberOfParticules:
                    return "Number";

                case MohidVariableType.NumberOfBeachedParticules:
                    return "Number";

                // Any value without a case above throws NotSupportedException.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
