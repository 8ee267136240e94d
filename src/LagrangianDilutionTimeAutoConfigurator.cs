/*
 * An auto-configuration step that gives a 60-minute dilution time to every Lagrangian discharge
 * whose dilution time is still zero. Configure scans the context's entities for Lagrangian and
 * Eulerian Mohid models that own at least one Lagrangian discharge. It sets the zero values
 * through SetDischargeDilutionTimeDefaultValue and then passes each of those models back to the
 * context with UpdateEntity.
 */
using System.Collections.ObjectModel;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;

namespace BriraTra.Selnoren.Mohid
{
    public class LagrangianDilutionTimeAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        private const int LagrangianDilutionTimeMinutesDefaultValue = 60;

        public void Configure(IAutoConfigurationVersionContext context)
        {
            ValidationHelper.IsNotNull(context);

            foreach (var lagrangianModel in context.Entities.OfType<MohidModelLagrangian>()
                                                   .Where(d => d.LagrangianDischargesCollection.Discharges.Any()))
            {
                SetDischargeDilutionTimeDefaultValue(lagrangianModel.LagrangianDischargesCollection.Discharges);
                // Every model that passed the filter is updated, even when none of its discharges
                // was zero.
                context.UpdateEntity(lagrangianModel);
            }

            foreach (var eulerianModel in context.Entities.OfType<MohidModelEulerian>()
                                                 .Where(d => d.LagrangianDischargesCollection.Discharges.Any()))
            {
                SetDischargeDilutionTimeDefaultValue(eulerianModel.LagrangianDischargesCollection.Discharges);
                context.UpdateEntity(eulerianModel);
            }
        }

        private static void SetDischargeDilutionTimeDefaultValue(Collection<MohidLagrangianDischarge> discharges)
        {
            ValidationHelper.IsNotNull(discharges);
            ValidationHelper.AllItemsAreNotNull(discharges);

            foreach (var discharge in discharges)
            {
                // Only zero counts as unset, so a value chosen earlier, such as 30, stays as it
                // is. Running the configurator a second time changes no values.
                if (discharge.DilutionTimeMinutes == 0)
                {
                    discharge.DilutionTimeMinutes = LagrangianDilutionTimeMinutesDefaultValue;
                }
            }
        }
    }
}
