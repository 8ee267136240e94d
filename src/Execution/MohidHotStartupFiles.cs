/*
 * Collects the hot-start files a MOHID project left in its domains' results directories for a
 * given time, and lets callers look one up by domain path and file type. LoadFromProject checks
 * the time against the model's START and END, builds the time suffix for the file names, and calls
 * the private AddFile once for each file kind. That AddFile throws when a file is missing; the
 * public AddFile and GetFile work on the same list.
 */
using BriraTra.Selnoren.Mohid.Project;
using OndeoSystems.Em2s;

namespace BriraTra.Selnoren.Mohid.Execution;

public class MohidHotStartupFile {
    public MohidHotStartupFile(string domainPath, MohidHotStartupFileType fileType, string fileName) {
        DomainPath = domainPath;
        FileType = fileType;
        FileName = fileName;
    }

    public string FileName { get; private set; }
    public string DomainPath { get; private set; }
    public MohidHotStartupFileType FileType { get; private set; }
}

public class MohidHotStartupFiles {
    private readonly List<MohidHotStartupFile> files = [];

    public MohidHotStartupFiles() {
    }

    public static MohidHotStartupFiles LoadFromProject(MohidProject project, DateTime time, bool rootDomainOnly) {
        var dataFile = new MohidDataFile(project.RootDomain.Modules.Model.DataFileName);
        var modelStart = dataFile.Root.GetAttribute("START").GetTimeValue();
        var modelEnd = dataFile.Root.GetAttribute("END").GetTimeValue();

        // Both bounds are inclusive, so END itself is accepted.
        if (time < modelStart || time > modelEnd) {
            throw new InvalidOperationException(ExecutionResources.TimeMustBeInsideThePeriod.FormatCurrentCulture(time,
                modelStart, modelEnd));
        }

        string timePartName = string.Empty;
        // At exactly END the names carry no suffix; any earlier time adds _yyyyMMdd-HHmmss before
        // the extension.
        if (time != modelEnd) {
            timePartName = $"_{time:yyyyMMdd}-{time:HHmmss}";
        }

        var result = new MohidHotStartupFiles();

        // Lagrangian projects contribute root-domain files only.
        if (project.IsLagrangianRun) {
            result.AddFile(project.RootDomain, MohidHotStartupFileType.Lagrangian, timePartName, ".fin");

            if (project.RootDomain.Modules.LitterOn.IsEnabled) {
                result.AddFile(project.RootDomain, MohidHotStartupFileType.Litter, timePartName, ".fin");
            }
        }
        else {
            foreach (var domain in project.AllDomains) {
                if (rootDomainOnly && !domain.IsRootDomain) {
                    continue;
                }

                result.AddFile(domain, MohidHotStartupFileType.Hydrodynamic, timePartName, ".fin");

                // Water-properties hot-start files use the .fin5 extension, unlike the other
                // kinds.
                if (domain.Modules.WaterProperties.IsEnabled && domain.WaterProperties.HasEnabledProperties) {
                    result.AddFile(domain, MohidHotStartupFileType.WaterProperties, timePartName, ".fin5");
                }

                if (domain.Modules.GOTM.IsEnabled) {
                    result.AddFile(domain, MohidHotStartupFileType.Turbulence, timePartName, ".fin");
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike the private overload, this one adds the entry without checking that the file exists
    /// or that the entry is a duplicate.
    /// </summary>
    public void AddFile(string domainPath, MohidHotStartupFileType fileType, string filePath) {
        files.Add(new MohidHotStartupFile(domainPath, fileType, filePath));
    }

    public MohidHotStartupFile GetFile(string domainPath, MohidHotStartupFileType fileType) {
        // Single throws when no entry matches, or when more than one does.
        return files.Single(f => f.DomainPath == domainPath && f.FileType == fileType);
    }

    private void AddFile(MohidProjectDomain domain, MohidHotStartupFileType fileType, string timePartName, string extension) {
        // The name is the enum member name plus the suffix and extension, for example Turbulence
        // followed by the suffix and .fin.
        string file = Path.Combine(domain.ResultsDirectory, fileType + timePartName + extension);
        if (!File.Exists(file)) {
            throw new FileNotFoundException(file);
        }

        files.Add(new MohidHotStartupFile(domain.DomainRelativePath, fileType, file));
    }
}
