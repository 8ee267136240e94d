/*
 * Imports a zipped model project into the configuration context, either as a new Eulerian model
 * (Import) or over an existing model entity (Update). Both entry points store the context and
 * target model in fields, then share the private Import, which unpacks the archive into a working
 * directory and builds a MohidProject over it. Domains are reconciled first, because the domain
 * list they fill is then read by the bypass, water property and Lagrangian steps. Discharges are
 * reconciled by case-insensitive name, so existing entities are kept and updated, new ones are
 * appended and missing ones are removed. The directory is then pruned, re-zipped into the model's
 * ZippedModel bytes and deleted.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using BriraTra.Selnoren.Mohid.Project;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriraTra.Selnoren.Mohid.Configuration
{
    /// <summary>
    /// Mohid model import into influx.
    /// </summary>
    public class MohidImportService : IMohidImportService
    {
        /// <summary>
        /// Mohid model.
        /// </summary>
        private MohidModel mohidModel;

        /// <summary>
        /// Mohid domains.
        /// </summary>
        private List<MohidDomain> mohidDomains;

        /// <summary>
        /// An import context.
        /// </summary>
        private IConfigurationImportContext context;

        /// <summary>
        /// A mohid model local directory.
        /// </summary>
        private string modelDirectory;

        /// <summary>
        /// Mohid project.
        /// </summary>
        private MohidProject mohidProject;

        /// <inheritdoc/>
        public void Import(IConfigurationImportContext context, byte[] fileContent)
        {
            // Stored in a field because every private import step reads the context through it.
            this.context = context;
            // A fresh import always creates an Eulerian model, so the Lagrangian branch of the
            // private Import is reached only through Update on an existing MohidModelLagrangian.
            this.mohidModel = new MohidModelEulerian()
            {
                Name = ConfigurationResources.ImportedMohidModel
            };

            // The model is registered before the import runs, so the domains created during the
            // import can point to it as Parent and Model.
            context.AddEntity(this.mohidModel);
            this.Import(fileContent);
        }

        /// <inheritdoc/>
        public void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent)
        {
            this.context = context;
            // Single throws unless exactly one model in the context has this Id.
            this.mohidModel = context.AllEntities.OfType<MohidModel>().Single(e => e.Id == entityTargetId);

            if (this.mohidModel == null)
            {
                throw new NotSupportedException();
            }

            // Captured before the import so that, once it finishes, each of the model's domains
            // that already existed can be handed to UpdateEntity. New domains are added with
            // AddEntity during the import.
            List<MohidDomain> existingDomains = context.AllEntities.OfType<MohidDomain>().Where(d => d.ModelId == this.mohidModel.Id).ToList();

            // Also rewrites the model's discharges, water property defaults and ZippedModel in
            // place.
            this.Import(fileContent);

            // Existing domains are updated first, then the model itself.
            existingDomains.ForEach(d => context.UpdateEntity(d));
            context.UpdateEntity(this.mohidModel);
        }

        /// <summary>
        /// Import a Mohid model.
        /// </summary>
        /// <param name="fileContent">File content.</param>
        private void Import(byte[] fileContent)
        {
            // The model gets its own directory under the context working directory, named by
            // GetModelDirectoryName. It is created if absent.
            this.modelDirectory = Path.Combine(this.context.WorkingDirectory, this.mohidModel.GetModelDirectoryName());
            PathHelper.CreateDirectoriesIfNotExists(this.modelDirectory);

            // The uploaded bytes are written to a fixed file name inside the model directory and
            // extracted in place.
            var modelPath = Path.Combine(this.modelDirectory, "Model.zip");
            File.WriteAllBytes(modelPath, fileContent);

            // Each entry returned by ZipHelper.UnZipFile is passed to ReportMessage.
            ZipHelper.UnZipFile(modelPath, modelDirectory).ForEach(f => context.ReportMessage(f));

            // Removes the uploaded archive once it is extracted, leaving only the project files in
            // the directory that ZipProject later packs.
            File.Delete(modelPath);

            // Check if eulerian model
            if (this.mohidModel is MohidModelEulerian)
            {
                // The cast is needed to pass the model to the discharge methods, which take the
                // Eulerian and Lagrangian model interfaces.
                MohidModelEulerian eulerianModel = (MohidModelEulerian)this.mohidModel;
                // The project field must be set before the import steps, which all read it.
                this.mohidProject = new MohidProject(this.modelDirectory, MohidModelType.Eulerian);

                // Must run first: it fills mohidDomains, which ImportBypassDischarges,
                // ImportWaterProperties and ImportLagrangianDomains look up by relative path or
                // name.
                this.ImportDomains();
                this.ImportDischarges(eulerianModel);
                this.ImportBypassDischarges(eulerianModel);
                this.ImportWaterProperties();

                // If it's eulerian we need to check if it supports Lagrangian
                if (MohidProject.IsLagrangianEnabled(this.modelDirectory))
                {
                    // A second project is read over the same directory as an embedded Lagrangian
                    // project. Its discharges are stored on the Eulerian model, which is also
                    // accepted as an IMohidModelLagrangian.
                    MohidProject lagragianProject = new (this.modelDirectory, MohidModelType.EmbeddedLagrangian);

                    this.ImportLagrangianDischarges(lagragianProject, eulerianModel);
                    this.ImportLagrangianDomains(lagragianProject);
                }
            }

            // Check if Lagragian model
            else if (this.mohidModel is MohidModelLagrangian)
            {
                // A standalone Lagrangian model has no Eulerian or bypass discharges. Its one
                // project serves both the domain import and the Lagrangian steps.
                MohidModelLagrangian lagrangianModel = (MohidModelLagrangian)this.mohidModel;
                this.mohidProject = new MohidProject(this.modelDirectory, MohidModelType.StandaloneLagrangian);
                this.ImportDomains();
                this.ImportWaterProperties();
                this.ImportLagrangianDischarges(this.mohidProject, lagrangianModel);
                this.ImportLagrangianDomains(this.mohidProject);
            }

            // Runs after every import step, because it deletes files from the extracted project.
            // It must also run before the directory is removed, because it zips that directory.
            ZipProject();
            Directory.Delete(this.modelDirectory, recursive: true);
        }

        /// <summary>
        /// Import domains.
        /// </summary>
        private void ImportDomains()
        {
            // Maps each project domain's relative path to its entity, so a child can find the
            // entity created for its parent.
            Dictionary<string, MohidDomain> map = new Dictionary<string, MohidDomain>();
            this.mohidDomains = new List<MohidDomain>();

            foreach (var projectDomain in this.mohidProject.AllDomains)
            {
                MohidDomain parentDomain = null;

                if (projectDomain.ParentDomain != null)
                {
                    // The indexer throws if the parent was not handled earlier in AllDomains, so
                    // the project must list each parent before its children.
                    parentDomain = map[projectDomain.ParentDomain.DomainRelativePath];
                }

                // On Update this returns the existing entity with the same parent and relative
                // path, so its Id and grid are kept.
                MohidDomain domain = this.GetOrCreateMohidDomain(parentDomain, projectDomain);
                this.ImportDomain(projectDomain, domain);
                // Add throws if two project domains share a relative path.
                map.Add(projectDomain.DomainRelativePath, domain);

                this.mohidDomains.Add(domain);
            }

            // Delete extra domains in the entity domains
            List<MohidDomain> existingDomains = this.GetAllDomains();
            // Holds the entities matched or created for the current file. Any existing domain
            // whose Id is not among them is deleted. For example, if the model held A and A/B but
            // the new file lists only A, then A/B is deleted.
            var newDomains = map.Values.ToArray();

            foreach (MohidDomain domain in existingDomains)
            {
                if (!newDomains.Any(d => d.Id == domain.Id))
                {
                    this.context.DeleteEntity(domain);
                }
            }
        }

        /// <summary>
        /// Get or create a mohid domain.
        /// </summary>
        /// <param name="parentDomain">Parent domain.</param>
        /// <param name="projectDomain">Mohid project domain.</param>
        /// <returns>The new domain.</returns>
        private MohidDomain GetOrCreateMohidDomain(MohidDomain parentDomain, MohidProjectDomain projectDomain)
        {
            MohidDomain domain = null;

            if (parentDomain == null)
            {
                // This is the main model
                domain = this.context.AllEntities.OfType<MohidDomain>().SingleOrDefault(e => e.Parent != null && e.Parent.Id == this.mohidModel.Id && e.RelativePath == projectDomain.DomainRelativePath);

                if (domain == null)
                {
                    // For a top-level domain, Parent and Model are both the model.
                    domain = new MohidDomain
                    {
                        Name = projectDomain.DomainName,
                        Parent = this.mohidModel,
                        Model = this.mohidModel,
                        RelativePath = projectDomain.DomainRelativePath,
                    };

                    this.context.AddEntity(domain);
                }
            }
            else
            {
                // A nested domain is matched under the parent entity resolved in ImportDomains, so
                // two children with the same relative path under different parents stay apart.
                domain = this.context.AllEntities.OfType<MohidDomain>().SingleOrDefault(e => e.Parent != null && e.Parent.Id == parentDomain.Id && e.RelativePath == projectDomain.DomainRelativePath);

                if (domain == null)
                {
                    domain = new MohidDomain
                    {
                        Name = projectDomain.DomainName,
                        Parent = parentDomain,
                        Model = this.mohidModel,
                        RelativePath = projectDomain.DomainRelativePath,
                    };

                    this.context.AddEntity(domain);
                }
            }

            return domain;
        }

        /// <summary>
        /// Import a mohid domain.
        /// </summary>
        /// <param name="projectDomain">Input domain.</param>
        /// <param name="domain">Target domain.</param>
        private void ImportDomain(MohidProjectDomain projectDomain, MohidDomain domain)
        {
            // Import the spatial grid
            SpatialGrid grid = MohidBathymetryReader.LoadSpatialGridFromFile(projectDomain.Modules.Bathymetry.DataFileName);
            // The grid is read from the bathymetry module's data file and named after the domain,
            // for example "North Grid".
            grid.Name = $"{domain.Name} Grid";

            if (domain.Grid == null)
            {
                domain.Grid = grid;
            }
            else
            {
                // The freshly read grid takes the old grid's Id, so the replacement keeps the same
                // identity instead of creating a new grid.
                grid.Id = domain.Grid.Id;
                domain.Grid = grid;
            }

            // Import the activated modules info
            var activeModules = projectDomain.Modules.All.Where(m => m.IsEnabled).Select(m => m.Name)
                .OrderBy(m => m)
                .ToList();
            domain.EulerianInfo.ActivatedModulesInfo = new (activeModules);
        }

        /// <summary>
        /// Get all model domains.
        /// </summary>
        /// <returns>Return a list of the model domains.</returns>
        private List<MohidDomain> GetAllDomains()
        {
            // Walks depth first from each top-level domain of the model, so every parent appears
            // in the list before its descendants.
            var list = new List<MohidDomain>();

            // Top-level domains are those whose Parent is the model itself. Deeper levels are
            // reached through the recursion.
            foreach (MohidDomain domain in this.context.AllEntities.OfType<MohidDomain>().Where(e => e.Parent != null && e.Parent.Id == this.mohidModel.Id))
            {
                this.PopulateDomains(domain, ref list);
            }

            return list;
        }

        /// <summary>
        /// Populate all domains recursively.
        /// </summary>
        /// <param name="domain">Target domain.</param>
        /// <param name="list">List.</param>
        private void PopulateDomains(MohidDomain domain, ref List<MohidDomain> list)
        {
            // Passing by ref is not needed to append. The same list instance is shared across all
            // levels of the recursion.
            list.Add(domain);

            // Children are found by scanning all context entities for this domain as Parent. This
            // repeats the scan once for each domain in the tree.
            foreach (MohidDomain domainChild in this.context.AllEntities.OfType<MohidDomain>().Where(e => e.Parent != null && e.Parent.Id == domain.Id))
            {
                this.PopulateDomains(domainChild, ref list);
            }
        }

        /// <summary>
        /// Import the eulerian discharges.
        /// </summary>
        /// <param name="model">Mohid eulerian model.</param>
        private void ImportDischarges(IMohidModelEulerian model)
        {
            // Discharges come from a single domain: the one with the most Eulerian discharges,
            // bypasses included in the count. OrderBy is stable, so on a tie LastOrDefault takes
            // the last tied domain. For counts 2, 5 and 5 the third domain is used. With no
            // domains the method returns and leaves the discharges untouched.
            MohidProjectDomain inputDomain = this.mohidProject.AllDomains.OrderBy(d => d.EulerianDischarges.Count).LastOrDefault();

            if (inputDomain == null)
            {
                return;
            }

            // Copy the discharges list
            List<MohidEulerianDischarge> toDelete = new (model.EulerianDischarges);
            // Starts as a copy of every current discharge. Each one matched in the file is removed
            // from it, so what remains at the end is no longer in the file.
            List<MohidEulerianDischarge> toImport = new ();

            // Bypasses are excluded here and handled per domain by ImportBypassDischarges.
            foreach (MohidProjectDischarge inputDischarge in inputDomain.EulerianDischarges.Where(d => !d.IsBypass))
            {
                // Look if the discharge is in the existing discharges
                MohidEulerianDischarge discharge = model.EulerianDischarges.FirstOrDefault(d => d.Name.Equals(inputDischarge.Name, StringComparison.InvariantCultureIgnoreCase));

                if (discharge == null)
                {
                    discharge = new MohidEulerianDischarge
                    {
                        Name = inputDischarge.Name
                    };

                    toImport.Add(discharge);
                }
                else
                {
                    toDelete.Remove(discharge);
                }

                // Position, level and default flow are overwritten on both new and matched
                // discharges.
                discharge.X = inputDischarge.X;
                discharge.Y = inputDischarge.Y;
                discharge.DischargeLevel = inputDischarge.EulerianDischargeLevel;
                discharge.Flow.DefaultValue = inputDischarge.FlowDefaultValue;

                // Iterates the model-side properties. File properties with no model counterpart
                // are ignored, and SingleOrDefault throws if two file properties share a name
                // apart from case.
                foreach (MohidDischargeProperty dischargeProperty in discharge.AllProperties)
                {
                    MohidProjectDischargeProperty importedProperty = inputDischarge.AllProperties.SingleOrDefault(c => c.Name.Equals(dischargeProperty.MohidName, StringComparison.InvariantCultureIgnoreCase));

                    if (importedProperty != null)
                    {
                        dischargeProperty.Description = importedProperty.Description;
                        dischargeProperty.Units = importedProperty.Units;
                        dischargeProperty.Value.DefaultValue = importedProperty.DefaultValue;
                    }
                }
            }

            // Update the model discharges
            model.EulerianDischarges.AddRange(toImport.OrderBy(e => e.Name).ToList());
            // New discharges are appended after the existing ones, sorted by name among
            // themselves. The leftover entries are then removed.
            foreach (MohidEulerianDischarge discharge in toDelete)
            {
                model.EulerianDischarges.Remove(discharge);
            }
        }

        /// <summary>
        /// Import the eulerian bypasses.
        /// </summary>
        /// <param name="model">Mohid eulerian model.</param>
        private void ImportBypassDischarges(IMohidModelEulerian model)
        {
            // Copy the discharges list
            List<MohidBypassDischarge> toDelete = new (model.BypassDischarges);
            // Unlike Eulerian discharges, bypasses are collected from every imported domain and
            // matched by both name and domain.
            List<MohidBypassDischarge> toImport = new ();

            foreach (MohidDomain domain in this.mohidDomains)
            {
                // Single throws unless exactly one project domain has this entity's relative path.
                // ImportDomains builds the entities from the same project, so each should have a
                // counterpart.
                MohidProjectDomain fileDomain = this.mohidProject.AllDomains.Single(d => d.DomainRelativePath == domain.RelativePath);

                foreach (MohidProjectDischarge inputDischarge in fileDomain.EulerianDischarges.Where(d => d.IsBypass))
                {
                    // Look if the discharge is in the existing discharges
                    MohidBypassDischarge discharge = model.BypassDischarges.Where(d => d.Name.Equals(inputDischarge.Name, StringComparison.InvariantCultureIgnoreCase))
                                                        .Where(d => d.Domain.Id == domain.Id)
                                                        .FirstOrDefault();

                    if (discharge == null)
                    {
                        discharge = new MohidBypassDischarge
                        {
                            Name = inputDischarge.Name,
                            Domain = domain
                        };

                        toImport.Add(discharge);
                    }
                    else
                    {
                        toDelete.Remove(discharge);
                    }

                    // Every bypass position field and the default flow are copied from the file on
                    // each import.
                    discharge.BypassLevel = inputDischarge.BypassLevel;
                    discharge.BypassCellI = inputDischarge.BypassCellI;
                    discharge.BypassCellJ = inputDischarge.BypassCellJ;
                    discharge.BypassCellK = inputDischarge.BypassCellK;
                    discharge.BypassI = inputDischarge.BypassI;
                    discharge.BypassJ = inputDischarge.BypassJ;
                    discharge.BypassK = inputDischarge.BypassK;
                    discharge.BypassSide = inputDischarge.BypassSide;
                    discharge.Flow.DefaultValue = inputDischarge.FlowDefaultValue;

                    foreach (MohidDischargeProperty dischargeProperty in discharge.AllProperties)
                    {
                        MohidProjectDischargeProperty importedProperty = inputDischarge.AllProperties.SingleOrDefault(c => c.Name.Equals(dischargeProperty.MohidName, StringComparison.InvariantCultureIgnoreCase));

                        if (importedProperty != null)
                        {
                            dischargeProperty.Description = importedProperty.Description;
                            dischargeProperty.Units = importedProperty.Units;
                            dischargeProperty.Value.DefaultValue = importedProperty.DefaultValue;
                        }
                    }
                }
            }

            // Update the model bypasses
            model.BypassDischarges.AddRange(toImport.OrderBy(e => e.Name).ToList());
            // Bypasses no longer present in any domain of the file are removed from the model.
            foreach (MohidBypassDischarge discharge in toDelete)
            {
                model.BypassDischarges.Remove(discharge);
            }
        }

        /// <summary>
        /// Import the water properties.
        /// </summary>
        private void ImportWaterProperties()
        {
            // Only domains with enabled properties are kept. They are sorted by enabled count,
            // highest first, and OrderByDescending keeps project order on ties. With counts 3, 7
            // and 7, the second domain supplies the defaults.
            var activeDomains = this.mohidProject.AllDomains.Where(d => d.WaterProperties.HasEnabledProperties)
                                                        .Select(d => new
                                                        {
                                                            Domain = d,
                                                            NumberOfProperties = d.WaterProperties.AllProperties.Count(wp => wp.IsEnabled)
                                                        })
                                                        .OrderByDescending(d => d.NumberOfProperties)
                                                        .ToList();

            // If we have any water property enabled, then we need to update the default value of the propertie
            if (activeDomains.Count > 0)
            {
                // All properties of that domain, enabled or not, supply default values. The model
                // properties are matched by MohidName without regard to case, and file properties
                // without a match are skipped.
                foreach (MohidProjectWaterProperty fileProperty in activeDomains.First().Domain.WaterProperties.AllProperties)
                {
                    var modelProperty = this.mohidModel.WaterProperties.AllProperties.FirstOrDefault(p => p.MohidName.Equals(fileProperty.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (modelProperty != null)
                    {
                        modelProperty.DefaultValue = fileProperty.DefaultValue;
                    }
                }
            }

            // Update the domains
            foreach (var fileDomain in this.mohidProject.AllDomains)
            {
                // Every project domain has an entity in mohidDomains, since ImportDomains builds
                // that list from the same project.
                var domain = this.mohidDomains.Single(c => c.RelativePath == fileDomain.DomainRelativePath);
                var activeWaterProperties = fileDomain.WaterProperties.AllProperties.Where(wp => wp.IsEnabled).Select(wp => wp.Name).ToList();
                // Stores the names of the enabled properties in file order, unlike the module
                // list, which is sorted.
                domain.EulerianInfo.ActivatedWaterProperties = new System.Collections.ObjectModel.Collection<string>(activeWaterProperties);
            }
        }

        /// <summary>
        /// Import the lagrangian discharges.
        /// </summary>
        /// <param name="lagragianProject">Lagrangian project.</param>
        /// <param name="model">Mohid lagrangian model.</param>
        private void ImportLagrangianDischarges(MohidProject lagragianProject, IMohidModelLagrangian model)
        {
            // Same rule as for Eulerian discharges: the domain with the most Lagrangian discharges
            // is used, the last one on a tie, and nothing changes if the project has no domains.
            // No bypass filter applies here.
            MohidProjectDomain inputDomain = lagragianProject.AllDomains.OrderBy(d => d.LagrangianDischarges.Count).LastOrDefault();

            if (inputDomain == null)
            {
                return;
            }

            // Copy the discharges list
            List<MohidLagrangianDischarge> toDelete = new (model.LagrangianDischarges);
            // New discharges are collected apart so they can be appended sorted by name after the
            // existing ones.
            List<MohidLagrangianDischarge> toImport = new ();

            foreach (MohidProjectDischarge inputDischarge in inputDomain.LagrangianDischarges)
            {
                // Look if the discharge is in the existing discharges
                MohidLagrangianDischarge discharge = model.LagrangianDischarges.FirstOrDefault(d => d.Name.Equals(inputDischarge.Name, StringComparison.InvariantCultureIgnoreCase));

                if (discharge == null)
                {
                    discharge = new MohidLagrangianDischarge
                    {
                        Name = inputDischarge.Name
                    };

                    toImport.Add(discharge);
                }
                else
                {
                    toDelete.Remove(discharge);
                }

                // Position, depth, dilution time, surface emission and default flow are always
                // overwritten from the file.
                discharge.X = inputDischarge.X;
                discharge.Y = inputDischarge.Y;
                discharge.Depth = inputDischarge.LagrangianDepth;
                discharge.DilutionTimeMinutes = inputDischarge.LagrangianDilutionTimeMinutes;
                discharge.SurfaceEmission = inputDischarge.LagrangianSurfaceEmission;
                discharge.Flow.DefaultValue = inputDischarge.FlowDefaultValue;

                // Only properties already on the discharge are filled. SingleOrDefault throws if
                // two file properties share a name apart from case.
                foreach (MohidDischargeProperty dischargeProperty in discharge.AllProperties)
                {
                    MohidProjectDischargeProperty importedProperty = inputDischarge.AllProperties.SingleOrDefault(c => c.Name.Equals(dischargeProperty.MohidName, StringComparison.InvariantCultureIgnoreCase));

                    if (importedProperty != null)
                    {
                        dischargeProperty.Description = importedProperty.Description;
                        dischargeProperty.Units = importedProperty.Units;
                        dischargeProperty.Value.DefaultValue = importedProperty.DefaultValue;
                    }
                }
            }

            // Update the model discharges
            model.LagrangianDischarges.AddRange(toImport.OrderBy(e => e.Name).ToList());
            // Lagrangian discharges absent from the chosen domain are removed from the model.
            foreach (MohidLagrangianDischarge discharge in toDelete)
            {
                model.LagrangianDischarges.Remove(discharge);
            }
        }

        /// <summary>
        /// Import the lagragian domains info.
        /// </summary>
        /// <param name="lagragianProject">Lagrangian project.</param>
        private void ImportLagrangianDomains(MohidProject lagragianProject)
        {
            // Runs over the entities from the Eulerian import. A project domain whose name matches
            // none of them is ignored.
            foreach (MohidDomain domain in this.mohidDomains)
            {
                // Search for the proper project domain
                MohidProjectDomain fileDomain = lagragianProject.AllDomains.SingleOrDefault(d => d.DomainName == domain.Name);

                if (fileDomain != null)
                {
                    // If we have the domain in the project then it's Lagrangian supported
                    domain.IsLagrangianSupported = true;

                    // Import the activated modules info
                    var activeModules = fileDomain.Modules.All.Where(m => m.IsEnabled).Select(m => m.Name)
                        .OrderBy(m => m)
                        .ToList();
                    // Module names are sorted, as in the Eulerian domain info.
                    domain.LagrangianInfo.ActivatedModulesInfo = new (activeModules);

                    // Import the activated Lagragian water properties info
                    var activeWaterProperties = fileDomain.WaterProperties.AllProperties.Where(wp => wp.IsEnabled).Select(wp => wp.Name).ToList();
                    domain.LagrangianInfo.ActivatedWaterProperties = new System.Collections.ObjectModel.Collection<string>(activeWaterProperties);
                }
                else
                {
                    // Resets to empty collections, so Lagrangian info left on a domain by an
                    // earlier import does not survive once the domain drops out of the Lagrangian
                    // project.
                    domain.IsLagrangianSupported = false;
                    domain.LagrangianInfo.ActivatedModulesInfo = new();
                    domain.LagrangianInfo.ActivatedWaterProperties = new();
                }
            }
        }

        /// <summary>
        /// Zip the Mohid project.
        /// </summary>
        private void ZipProject()
        {
            // Remove unnecessary directories and files
            foreach (MohidProjectDomain domain in this.mohidProject.AllDomains)
            {
                // Delete unnecessary directories
                List<string> directories = new () { domain.ExeDirectory, domain.DataDirectory };
                // Under each domain directory only the exe, data and child domain directories are
                // kept. Any other subdirectory is deleted recursively.
                directories.AddRange(domain.ChildrenDomains.Select(d => d.DomainAbsoluteDirectory));

                var currentDirectories = Directory.GetDirectories(domain.DomainAbsoluteDirectory);

                foreach (string directory in currentDirectories)
                {
                    // Paths are compared as whole strings without regard to case, so they must be
                    // in the same form as the ones Directory.GetDirectories returns.
                    if (!directories.Exists(d => d.Equals(directory, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        Directory.Delete(directory, recursive: true);
                    }
                }

                // Clear data directory
                List<string> mainFiles = domain.Modules.All.Select(m => m.DataFileName).ToList();
                // Despite the variable name, this holds file paths. Discharge files are kept only
                // if some module uses them as its data file.
                currentDirectories = Directory.GetFiles(domain.DataDirectory, "discharge_*.*");

                foreach (string file in currentDirectories)
                {
                    if (!mainFiles.Exists(d => d.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        File.Delete(file);
                    }
                }

                // Files matching these patterns are always removed from the data directory,
                // whatever the modules reference.
                Directory.GetFiles(domain.DataDirectory, "meteo_*.*").ForEach(f => File.Delete(f));
                Directory.GetFiles(domain.DataDirectory, "best_*.*").ForEach(f => File.Delete(f));
                Directory.GetFiles(domain.DataDirectory, "swan_*.*").ForEach(f => File.Delete(f));
                Directory.GetFiles(domain.DataDirectory, "BOXRESTARTFILE_*.*").ForEach(f => File.Delete(f));
                // Every .hdf file in the data directory is deleted. Module data files read earlier
                // in the import, such as the bathymetry, were already loaded into the entities.
                Directory.GetFiles(domain.DataDirectory, "*.hdf").ForEach(f => File.Delete(f));
                Directory.GetFiles(domain.DataDirectory, "error*.*").ForEach(f => File.Delete(f));

                // Clear exe directory
                mainFiles = new () { domain.MohidProjectFilePath };
                // Only the project file and Tree.dat survive in the exe directory. Every other
                // file there is deleted.
                mainFiles.Add(Path.Combine(domain.ExeDirectory, "Tree.dat"));
                currentDirectories = Directory.GetFiles(domain.ExeDirectory);

                foreach (string file in currentDirectories)
                {
                    if (!mainFiles.Exists(d => d.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        File.Delete(file);
                    }
                }
            }

            // The archive is written to the working directory, outside the model directory being
            // packed, so it is not packed into itself.
            var zipFilePath = Path.Combine(this.context.WorkingDirectory, "Model.zip");
            ZipHelper.ZipDirectory(zipFilePath, this.modelDirectory);

            // The trimmed project is kept as bytes on the model entity. The temporary archive is
            // then deleted.
            this.mohidModel.ZippedModel = File.ReadAllBytes(zipFilePath);
            File.Delete(zipFilePath);
        }
    }
}
