namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// Discover all enabled modules looking Nomfich.dat values
    /// </summary>
    public class MohidProjectModules
    {
        #region Private Fields

        private readonly MohidProjectDomain domain;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MohidProjectModules"/> class.
        /// </summary>
        /// <param name="domain">The domain in question</param>
        public MohidProjectModules(MohidProjectDomain domain)
        {
            this.domain = domain;

            // Each module reads its keywords from this domain's Nomfich.dat; a module is enabled
            // only when its data keyword is present.
            this.Model = new MohidProjectModule(domain, "Model", "IN_MODEL");

            this.Bathymetry = new MohidProjectModule(domain, "Bathymetry", "IN_BATIM");

            this.Hydrodynamic = new MohidProjectModule(domain, "Hydrodynamic", "IN_DAD3D", "OUT_DESF", "IN_CNDI", "OUT_FIN");

            // Discharges, water properties, waves and the Lagrangian module are the ones whose
            // data files the domain loads when enabled.
            this.WaterProperties = new MohidProjectModule(domain, "Waterproperties", "DISPQUAL", "EUL_HDF", "EUL_INI", "EUL_FIN");

            this.Discharges = new MohidProjectModule(domain, "Discharges", "DISCHARG");

            this.Atmosphere = new MohidProjectModule(domain, "Atmosphere", "SURF_DAT", "SURF_HDF", "SURF_INI", "SURF_FIN");

            this.InterfaceSedimentWater = new MohidProjectModule(domain, "InterfaceSedimentWater", "BOT_DAT", "BOT_HDF", "BOT_INI", "BOT_FIN");

            this.Geometry = new MohidProjectModule(domain, "Geometry", "DOMAIN");

            this.Waves = new MohidProjectModule(domain, "Waves", "WAVES_DAT", "WAVES_HDF", "WAVES_INI", "WAVES_FIN");

            this.Tides = new MohidProjectModule(domain, "Tides", "IN_TIDES");

            this.Turbulence = new MohidProjectModule(domain, "Turbulence", "IN_TURB", "TURB_HDF", "TURB_INI", "TURB_FIN");

            this.Assimilation = new MohidProjectModule(domain, "Assimilation", "ASSIMILA_DAT", "ASSIMILA_HDF", "ASSIMILA_INI", "ASSIMILA_FIN");

            this.FreeVerticalMovement = new MohidProjectModule(domain, "Free Vertical Movement", "FREE_DAT");

            this.InterfaceWaterAir = new MohidProjectModule(domain, "InterfaceWaterAir", "AIRW_DAT", "AIRW_HDF", "AIRW_INI", "AIRW_FIN");

            this.GOTM = new MohidProjectModule(domain, "GOTM", "TURB_GOTM");

            this.Lagrangian = new MohidProjectModule(domain, "Lagrangian", "PARTIC_DATA", "PARTIC_HDF", "PARTIC_INI", "PARTIC_FIN");

            // Litter uses its initial condition keyword also as its data keyword, so it counts as
            // enabled whenever LITTER_INI is set.
            this.LitterOn = new MohidProjectModule(domain, "Litter", "LITTER_INI", "LITTER_HDF", "LITTER_INI", "LITTER_FIN");
        }
        #endregion

        /// <summary>
        /// Gets all the modules
        /// </summary>
        public MohidProjectModule[] All {
            get
            {
                // A new array on each call, in a fixed order differing from the constructor's;
                // changing it is not reflected back in the properties.
                return new[]
                {
                    this.Bathymetry,
                    this.Model,
                    this.Hydrodynamic,
                    this.WaterProperties,
                    this.Discharges,
                    this.Atmosphere,
                    this.InterfaceSedimentWater,
                    this.Geometry,
                    this.Waves,
                    this.Tides,
                    this.Lagrangian,
                    this.Turbulence,
                    this.GOTM,
                    this.LitterOn,
                    this.Assimilation,
                    this.InterfaceWaterAir,
                    this.FreeVerticalMovement
                };
            }
        }

        /// <summary>
        /// Gets the hydrodynamic module
        /// </summary>
        public MohidProjectModule Hydrodynamic { get; private set; }

        /// <summary>
        /// Gets the bathymetry module
        /// </summary>
        public MohidProjectModule Bathymetry { get; private set; }

        /// <summary>
        /// Gets the water properties module
        /// </summary>
        public MohidProjectModule WaterProperties { get; private set; }

        /// <summary>
        /// Gets the discharges module
        /// </summary>
        public MohidProjectModule Discharges { get; private set; }

        /// <summary>
        /// Gets the module model
        /// </summary>
        public MohidProjectModule Model { get; private set; }

        /// <summary>
        /// Gets the atmosphere module
        /// </summary>
        public MohidProjectModule Atmosphere { get; private set; }

        /// <summary>
        /// Gets the module for the interface between sediment and water
        /// </summary>
        public MohidProjectModule InterfaceSedimentWater { get; private set; }

        /// <summary>
        /// Gets the geometry module
        /// </summary>
        public MohidProjectModule Geometry { get; private set; }

        /// <summary>
        /// Gets the waves module
        /// </summary>
        public MohidProjectModule Waves { get; private set; }

        /// <summary>
        /// Gets the tides module
        /// </summary>
        public MohidProjectModule Tides { get; private set; }

        /// <summary>
        /// Gets the lagrangian module
        /// </summary>
        public MohidProjectModule Lagrangian { get; private set; }

        /// <summary>
        /// Gets the turbulence module
        /// </summary>
        public MohidProjectModule Turbulence { get; private set; }

        /// <summary>
        /// Gets the module that allow import and export assimilation files
        /// </summary>
        public MohidProjectModule Assimilation { get; private set; }

        /// <summary>
        /// Gets the GOTM module
        /// </summary>
        public MohidProjectModule GOTM { get; private set; }
        
        /// <summary>
        /// Gets the litter module
        /// </summary>
        public MohidProjectModule LitterOn { get; private set; }
        
        /// <summary>
        /// Gets the interface water air module
        /// </summary>
        public MohidProjectModule InterfaceWaterAir { get; private set; }

        /// <summary>
        /// Gets the free vertical movement module
        /// </summary>
        public MohidProjectModule FreeVerticalMovement { get; private set; }
    }
}
