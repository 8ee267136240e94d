using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using OndeoSystems.Em2s;
using OndeoSystems.Influx.Spatial;

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// Provides methods to read files in the Mohid bathymetry format
    /// </summary>
    public static class MohidBathymetryReader
    {
        /// <summary>
        /// Loads the spatial grid from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static RectangularRegularySpacedSpatialGrid LoadRegularSpatialGridFromFile(string fileName)
        {
            var result = LoadSpatialGridFromFile(fileName);
            if (result is not RectangularRegularySpacedSpatialGrid)
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportMismatchedGridType, typeof(RectangularRegularySpacedSpatialGrid).Name));
            }

            return (RectangularRegularySpacedSpatialGrid)result;
        }

        /// <summary>
        /// Loads the irregular spatial grid from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static IrregularSpatialGrid LoadIrregularSpatialGridFromFile(string fileName)
        {
            var result = LoadSpatialGridFromFile(fileName);
            if (result is not IrregularSpatialGrid)
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportMismatchedGridType, typeof(IrregularSpatialGrid).Name));
            }

            return (IrregularSpatialGrid)result;
        }

        /// <summary>
        /// Loads the spatial grid from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static SpatialGrid LoadSpatialGridFromFile(string fileName)
        {
            MohidFileContent mohidFile = ReadMohidFile(fileName);

            // Check for mandatory parameters
            CheckGridParameters(mohidFile);

            // Check grid type
            // Rectangular (with possible irregular spacing)
            if (mohidFile.ContainsParameter("CONSTANT_SPACING_X") && mohidFile.GetParameterValue("CONSTANT_SPACING_X") == "1")
            {
                // Regular
                if (mohidFile.GetParameterValue("CONSTANT_SPACING_Y") != "1" || !mohidFile.ContainsParameter("DX") || !mohidFile.ContainsParameter("DY"))
                {
                    throw new InvalidDataException(ProjectResources.GridImportUncompletedRegularEquallySpacedGridStructure);
                }

                return CreateRegularSpatialGrid(mohidFile);
            }
            else if (mohidFile.ContainsSection("XX") && mohidFile.ContainsSection("YY"))
            {
                // Rectangular irregularly spaced
                double[] iXX = mohidFile.GetSection("XX").Get1DArrayOfDouble();
                double[] iYY = mohidFile.GetSection("YY").Get1DArrayOfDouble();
                // An axis with n+1 edge coordinates yields n intervals; fewer than two coordinates
                // throw in GetIntervalValues.
                double[] xVals = GetIntervalValues(iXX);
                double[] yVals = GetIntervalValues(iYY);
                int[] iBounds = ParseIntegers(mohidFile.GetParameterValue("ILB_IUB"));
                int[] jBounds = ParseIntegers(mohidFile.GetParameterValue("JLB_JUB"));

                // The step estimate divides the last XX coordinate by the column count from
                // JLB_JUB, which assumes XX starts at zero; with XX = 0 10 20 and 2 columns,
                // xDelta is 10.
                var xDelta = iXX.Last() / jBounds[1];
                var yDelta = iYY.Last() / iBounds[1];
                // Deviation is the summed absolute gap between each interval and the estimated
                // step, so small errors in many intervals add up toward the 0.001 limit.
                var xDevi = xVals.Sum(x => Math.Abs(x - xDelta));
                var yDevi = yVals.Sum(y => Math.Abs(y - yDelta));
                // When both axes are uniform within 0.001 in total, the grid is returned as a
                // regular grid instead of an irregularly spaced one.
                if (Math.Max(xDevi, yDevi) < 0.001)
                {
                    // Rounding to six decimals removes the floating noise left by the division, so
                    // a step of 10 stays 10 rather than 9.9999999.
                    return CreateRectangularRegularGrid(mohidFile, Math.Round(xDelta, 6), Math.Round(yDelta, 6));
                }

                return CreateRectangularIrregularySpacedGrid(mohidFile, xVals, yVals);
            }
            else if (mohidFile.ContainsSection("CornersXY"))
            {
                Location[] corners = mohidFile.GetSection("CornersXY").GetArrayOfLocation();
                int[] iBounds = ParseIntegers(mohidFile.GetParameterValue("ILB_IUB"));
                int[] jBounds = ParseIntegers(mohidFile.GetParameterValue("JLB_JUB"));

                // Check if enough corners for a curvilinear grid
                if (corners.Length != (((iBounds.Last() + 1) * (jBounds.Last() + 1))))
                {
                    throw new NotSupportedException(ProjectResources.GridImportCurvilinearGridUnsupported);
                }

                // Corners are laid out row by row, with columns varying fastest, matching the read
                // order of the CornersXY section.
                Location[,] cornerGrid = ConvertArrayOfLocationTo2DArray(corners, iBounds.Last() + 1, jBounds.Last() + 1);

                // Create curvilinear grid
                return CreateIrregularSpatialGridFromCorners(mohidFile, cornerGrid);
            }
            else
            {
                throw new NotSupportedException(ProjectResources.GridImportUnknowGridType);
            }
        }

        #region Private methods

        /// <summary>
        /// Reads span file from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>MohidFileContent.</returns>
        private static MohidFileContent ReadMohidFile(string fileName)
        {
            MohidFileContent mohidFile = new MohidFileContent();

            using (StreamReader fileStream = new StreamReader(fileName, Encoding.UTF8))
            {
                int lineCount = 0;
                MohidSection currentSection = null;

                while (!fileStream.EndOfStream)
                {
                    lineCount++;
                    string line = fileStream.ReadLine().Trim();

                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // Any trimmed line beginning with '<' is a tag; inside a section it must
                        // close that section, so nested sections are not supported.
                        if (line[0] == '<')
                        {
                            // Start or end of an MhIDataSection
                            if (currentSection == null)
                            {
                                // Start a new section
                                if (line.Length < 4 || line.Last() != '>')
                                {
                                    throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidStartBlockTag, lineCount));
                                }

                                string sectionName = line.Substring(1, line.Length - 2);
                                // Stripping the "Begin" prefix makes "<BeginXX>" and "<XX>" open
                                // the same section name, which the end tags then repeat.
                                if (sectionName.StartsWith("Begin", StringComparison.InvariantCulture))
                                {
                                    // Some files use a word "Begin" at the beginning of each section
                                    sectionName = sectionName.Substring(5, sectionName.Length - 5);
                                }

                                currentSection = new MohidSection(sectionName);
                            }
                            else
                            {
                                // Either finish the ongoing section
                                string expectedEndTag1 = string.Format(CultureInfo.InvariantCulture, "<\\{0}>", currentSection.Name);
                                string expectedEndTag2 = string.Format(CultureInfo.InvariantCulture, "<End{0}>", currentSection.Name);
                                // Both "<\Name>" and "<EndName>" close a section; any other tag
                                // while a section is open throws with the line number.
                                if (line != expectedEndTag1 && line != expectedEndTag2)
                                {
                                    throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidEndBlockTag, lineCount));
                                }

                                // Register section
                                mohidFile.AddSection(currentSection);
                                currentSection = null;
                            }
                        }
                        else
                        {
                            if (currentSection == null)
                            {
                                // Parameter entry
                                string[] splitLine = line.Split(':');
                                // A parameter line must contain exactly one colon with text on
                                // both sides, so values that themselves contain a colon are
                                // rejected.
                                if (splitLine.Length != 2 || string.IsNullOrWhiteSpace(splitLine[0]) || string.IsNullOrWhiteSpace(splitLine[1]))
                                {
                                    throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidLine, lineCount));
                                }

                                mohidFile.AddParameter(new MohidParameter(splitLine[0].Trim(), splitLine[1].Trim()));
                            }
                            else
                            {
                                // Section entry
                                currentSection.AppendLineData(line);
                            }
                        }
                    }
                }

                // A file that ends while a section is still open is rejected instead of dropping
                // the partial section.
                if (currentSection != null)
                {
                    throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportMissingEndBlock, currentSection.Name));
                }
            }

            return mohidFile;
        }

        /// <summary>
        /// Checks the grid parameters.
        /// </summary>
        /// <param name="mohidFile">The mohid file.</param>
        private static void CheckGridParameters(MohidFileContent mohidFile)
        {
            int[] iBounds = ParseIntegers(mohidFile.GetParameterValue("ILB_IUB"));
            // Lower bounds must be exactly 1 and the upper bound at least 1, so the upper bound
            // equals the row or column count.
            if (iBounds.Length != 2 || iBounds[0] != 1 || iBounds[1] < iBounds[0])
            {
                throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidParameter, "ILB_IUB"));
            }

            int[] jBounds = ParseIntegers(mohidFile.GetParameterValue("JLB_JUB"));
            if (jBounds.Length != 2 || jBounds[0] != 1 || jBounds[1] < jBounds[0])
            {
                throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidParameter, "JLB_JUB"));
            }

            int[] coordinateType = ParseIntegers(mohidFile.GetParameterValue("COORD_TIP"));
            // Only coordinate type 4 is accepted; any other value or a list of values throws.
            if (coordinateType.Length != 1 || coordinateType[0] != 4)
            {
                throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidParameter, "COORD_TIP"));
            }
        }

        /// <summary>
        /// Creates the regular spatial grid.
        /// </summary>
        /// <param name="mohidFile">The mohid file.</param>
        /// <returns>RectangularRegularSpacedSpatialGrid.</returns>
        private static SpatialGrid CreateRegularSpatialGrid(MohidFileContent mohidFile)
        {
            return CreateRectangularRegularGrid(mohidFile,
                ParseDoubles(mohidFile.GetParameterValue("DX")).First(),
                ParseDoubles(mohidFile.GetParameterValue("DY")).First());
        }

        private static SpatialGrid CreateRectangularRegularGrid(MohidFileContent mohidFile, double longitudeIncrement, double latitudeIncrement)
        {
            double[] origin = ParseDoubles(mohidFile.GetParameterValue("ORIGIN"));

            RectangularRegularySpacedSpatialGrid grid = new RectangularRegularySpacedSpatialGrid()
            {
                Rows = ParseIntegers(mohidFile.GetParameterValue("ILB_IUB")).Last(),
                Columns = ParseIntegers(mohidFile.GetParameterValue("JLB_JUB")).Last(),
                HorizontalFirstPoint = origin[0],
                VerticalFirstPoint = origin[1],
                HorizontalIncrement = longitudeIncrement,
                VerticalIncrement = latitudeIncrement
            };

            // SingleOrDefault throws if GRID_ANGLE appears more than once; a missing angle leaves
            // the grid default.
            MohidParameter gridAngleParameter = mohidFile.Parameters.SingleOrDefault(p => p.Name.Equals("GRID_ANGLE", StringComparison.InvariantCultureIgnoreCase));
            if (gridAngleParameter != null)
            {
                // The angle is kept in degrees here, while the curvilinear builders convert it to
                // radians.
                grid.AngleDegrees = ParseDoubles(gridAngleParameter.StringValue).First();
            }

            FillCellTypeSpatialData(mohidFile, grid);

            return grid;
        }

        private static SpatialGrid CreateRectangularIrregularySpacedGrid(MohidFileContent mohidFile, double[] longitudeIncrement, double[] latitudeIncrement)
        {
            double[] origin = ParseDoubles(mohidFile.GetParameterValue("ORIGIN"));

            RectangularIrregularySpacedSpatialGrid grid = new RectangularIrregularySpacedSpatialGrid()
            {
                Rows = ParseIntegers(mohidFile.GetParameterValue("ILB_IUB")).Last(),
                Columns = ParseIntegers(mohidFile.GetParameterValue("JLB_JUB")).Last(),
                HorizontalFirstPoint = origin[0],
                VerticalFirstPoint = origin[1],
                HorizontalIncrements = new System.Collections.ObjectModel.Collection<double>(longitudeIncrement.ToList()),
                VerticalIncrements = new System.Collections.ObjectModel.Collection<double>(latitudeIncrement.ToList())
            };

            MohidParameter angleParameter = mohidFile.Parameters.SingleOrDefault(p => p.Name.Equals("GRID_ANGLE", StringComparison.InvariantCultureIgnoreCase));
            if (angleParameter != null)
            {
                grid.AngleDegrees = ParseDoubles(angleParameter.StringValue).First();
            }

            FillCellTypeSpatialData(mohidFile, grid);

            return grid;
        }

        private static SpatialGrid CreateIrregularRectangularSpatialGrid(MohidFileContent mohidFile)
        {
            // Irregular rectangular
            double[] origin = ParseDoubles(mohidFile.GetParameterValue("ORIGIN"));
            double OriginX = origin[0];
            double OriginY = origin[1];
            IrregularSpatialGrid grid = new IrregularSpatialGrid()
            {
                Rows = ParseIntegers(mohidFile.GetParameterValue("ILB_IUB")).Last(),
                Columns = ParseIntegers(mohidFile.GetParameterValue("JLB_JUB")).Last()
            };

            MohidParameter gridAngleParameter = mohidFile.Parameters.SingleOrDefault(p => p.Name.Equals("GRID_ANGLE", StringComparison.InvariantCultureIgnoreCase));
            double angle = 0;
            if (gridAngleParameter != null)
            {
                angle = ParseDoubles(gridAngleParameter.StringValue).First() * Math.PI / 180;
            }

            double[] iXX, iYY;
            iXX = mohidFile.GetSection("XX").Get1DArrayOfDouble();
            iYY = mohidFile.GetSection("YY").Get1DArrayOfDouble();

            // Check data elements matching grid dimension
            if (iXX.Length != (grid.Columns + 1))
            {
                throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidDataItemCount, "XX", iXX.Length, grid.Columns));
            }

            if (iYY.Length != (grid.Rows + 1))
            {
                throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidDataItemCount, "YY", iYY.Length, grid.Rows));
            }

            // Only the first Columns and Rows edge values are used, so the last edge of each axis
            // is ignored when placing cells.
            Location[] horizontalOrigins = new Location[grid.Columns];
            Location[] verticalOrigins = new Location[grid.Rows];
            for (int counter = 0; counter < grid.Columns; counter++)
            {
                double cHorV = iXX[counter];
                // Offsets along the grid axis are rotated by the angle: sine goes to latitude and
                // cosine to longitude, as Location takes latitude first.
                horizontalOrigins[counter] = new Location(cHorV * Math.Sin(angle), cHorV * Math.Cos(angle));
            }

            for (int counter = 0; counter < grid.Rows; counter++)
            {
                double cVertV = iYY[counter];
                // The vertical axis is rotated a further quarter turn so it stays perpendicular to
                // the horizontal axis.
                verticalOrigins[counter] = new Location(cVertV * Math.Sin(angle + Math.PI / 2), cVertV * Math.Cos(angle + Math.PI / 2));
            }

            // The origin corresponds to the center of the first cell

            Location[,] iGridCenter = new Location[grid.Rows, grid.Columns];
            for (int j = 0, V = 0; j < grid.Rows; j++, V++)
            {
                // Each row starts at the origin shifted by that row's rotated vertical offset;
                // column offsets are then added to it.
                Location bGridOrigin = new Location(OriginY + verticalOrigins[V].Latitude, OriginX + verticalOrigins[V].Longitude);

                for (int i = 0; i < grid.Columns; i++)
                {
                    iGridCenter[j, i] = new Location
                    {
                        Latitude = bGridOrigin.Latitude + horizontalOrigins[i].Latitude,
                        Longitude = bGridOrigin.Longitude + horizontalOrigins[i].Longitude
                    };
                }
            }

            grid.Grid = iGridCenter;

            FillCellTypeSpatialData(mohidFile, grid);

            return grid;
        }

        private static SpatialGrid CreateIrregularSpatialGridFromCorners(MohidFileContent mohidFile, Location[,] corners)
        {
            double[] origin = ParseDoubles(mohidFile.GetParameterValue("ORIGIN"));
            double originX = origin[0];
            double originY = origin[1];
            IrregularSpatialGrid grid = new IrregularSpatialGrid()
            {
                Rows = ParseIntegers(mohidFile.GetParameterValue("ILB_IUB")).Last(),
                Columns = ParseIntegers(mohidFile.GetParameterValue("JLB_JUB")).Last()
            };

            MohidParameter gridAngleParameter = mohidFile.Parameters.SingleOrDefault(p => p.Name.Equals("GRID_ANGLE", StringComparison.InvariantCultureIgnoreCase));
            double angle = 0;
            if (gridAngleParameter != null)
            {
                angle = ParseDoubles(gridAngleParameter.StringValue).First() * Math.PI / 180;
            }

            // Each cell centre is the mean of its four corners; origin and angle are read but do
            // not change it.
            Location[,] centers = new Location[grid.Rows, grid.Columns];
            for (int j = 0; j < grid.Rows; j++)
            {
                for (int i = 0; i < grid.Columns; i++)
                {
                    centers[j, i] = new Location((corners[j, i].Latitude + corners[j + 1, i].Latitude + corners[j, i + 1].Latitude + corners[j + 1, i + 1].Latitude) / 4,
                        (corners[j, i].Longitude + corners[j + 1, i].Longitude + corners[j, i + 1].Longitude + corners[j + 1, i + 1].Longitude) / 4);
                }
            }

            grid.Grid = centers;

            FillCellTypeSpatialData(mohidFile, grid);

            return grid;
        }

        private static void FillCellTypeSpatialData(MohidFileContent mohidFile, SpatialGrid spatialGrid)
        {
            if (mohidFile.ContainsSection("GridData2D"))
            {
                // CelsType is is the SpatialData with CellTypes, as cellTyeps can have more valees than 2 we make it so constrainde
                int totalRows = spatialGrid.Rows;
                int totalColumns = spatialGrid.Columns;

                MohidSection gridDataSection = mohidFile.GetSection("GridData2D");
                // The cell data must hold exactly one value per cell, one per line; a mismatch
                // throws before any parsing.
                if (gridDataSection.Data.Length != totalRows * totalColumns)
                {
                    throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportInvalidDataItemCount, "GridData2D", gridDataSection.Data.Length, totalRows * totalColumns));
                }

                // FILL_VALUE is only required when a GridData2D section exists.
                double fillValue = ParseDoubles(mohidFile.GetParameterValue("FILL_VALUE")).First();
                CellTypeSpatialData bathymetryCellType = new CellTypeSpatialData(totalRows, totalColumns);
                double[] values = gridDataSection.Get1DArrayOfDouble();

                // Se vuelven los valores de Mohid en que, para irregular, es FillValue y Ok, como en un vectorial en 1 D
                for (int row = 0; row < totalRows; row++)
                {
                    for (int col = 0; col < totalColumns; col++)
                    {
                        // Values are stored row by row, so index row * columns + col; in a
                        // 3-column grid, row 1 column 2 is item 5.
                        double val = values[row * totalColumns + col];
                        // An exact match with the fill value marks a cell invalid; every other
                        // value, including depths near it, is active.
                        bathymetryCellType[row, col] = val == fillValue ? SpatialCellType.NotValid : SpatialCellType.Active;
                    }
                }

                // Without a GridData2D section the grid keeps whatever cell types it was created
                // with.
                spatialGrid.CellsType = bathymetryCellType;
            }
        }

        /// <summary>
        /// Parses the string as a list of floating point values.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        /// <returns>System.Double.</returns>
        private static double[] ParseDoubles(string stringValue)
        {
            var result = new List<double>();

            // Values are separated only by spaces; tabs or commas inside a value make double.Parse
            // throw.
            var splitStrings = stringValue.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var value in splitStrings)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    result.Add(double.Parse(value, CultureInfo.InvariantCulture));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Parses the string as a list of integer values.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        /// <returns>int.</returns>
        private static int[] ParseIntegers(string stringValue)
        {
            var result = new List<int>();

            var splitStrings = stringValue.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var value in splitStrings)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // There might be incompatibilities in the floating point values, so we round them
                    if (value.Contains(".0000"))
                    {
                        result.Add(Convert.ToInt32(double.Parse(value, CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        result.Add(int.Parse(value, CultureInfo.InvariantCulture));
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the intervals of a set of values.
        /// </summary>
        /// <param name="inputValues">The input values.</param>
        /// <returns>System.Double[].</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        private static double[] GetIntervalValues(double[] inputValues)
        {
            if (inputValues.Length < 2)
            {
                throw new NotSupportedException();
            }

            var result = new List<double>();

            double lastValue = inputValues[0];
            for (int i = 1; i < inputValues.Length; i++)
            {
                // Each interval is the difference between neighbours, so 0 10 25 gives 10 15.
                result.Add(inputValues[i] - lastValue);
                lastValue = inputValues[i];
            }

            return result.ToArray();
        }

        /// <summary>
        /// Converts a 1D array to a 2D array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="rows">The total number of rows.</param>
        /// <param name="columns">The total number of columns.</param>
        /// <returns>RallavikSystems.Em2s.Location[].</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        private static Location[,] ConvertArrayOfLocationTo2DArray(Location[] array, int rows, int columns)
        {
            // The length must equal rows times columns exactly; otherwise the copy would leave
            // gaps or run past the end.
            if (array.Length != (rows * columns))
            {
                throw new NotSupportedException();
            }

            Location[,] result = new Location[rows, columns];

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    result[y, x] = array[y * columns + x];
                }
            }

            return result;
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Represents a Mohid parameter
        /// </summary>
        class MohidParameter
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MohidParameter" /> class.
            /// </summary>
            /// <param name="name">The Mohid parameter name.</param>
            /// <param name="stringValue">Value of the parameter as a string.</param>
            public MohidParameter(string name, string stringValue)
            {
                this.Name = name;
                this.StringValue = stringValue;
            }

            /// <summary>
            /// Gets the parameter name.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// The parameter value in string format.
            /// </summary>
            public string StringValue { get; private set; }
        }

        /// <summary>
        /// Represents a Mohid file Content.
        /// </summary>
        class MohidFileContent
        {
            private readonly List<MohidParameter> parameters = new List<MohidParameter>();

            private readonly List<MohidSection> sections = new List<MohidSection>();

            /// <summary>
            /// Gets the parameters.
            /// </summary>
            public MohidParameter[] Parameters
            {
                get { return this.parameters.ToArray(); }
            }

            /// <summary>
            /// Gets the sections.
            /// </summary>
            public MohidSection[] Sections
            {
                get { return this.sections.ToArray(); }
            }

            /// <summary>
            /// Adds the parameter.
            /// </summary>
            /// <param name="parameter">The parameter.</param>
            public void AddParameter(MohidParameter parameter)
            {
                this.parameters.Add(parameter);
            }

            /// <summary>
            /// Adds the section.
            /// </summary>
            /// <param name="section">The section.</param>
            public void AddSection(MohidSection section)
            {
                this.sections.Add(section);
            }

            /// <summary>
            /// Checks wheher there is a param by that name.
            /// </summary>
            /// <param name="name">The parameter name.</param>
            /// <returns>true if a parameter by the given name exists, false otherwise.</returns>
            public bool ContainsParameter(string name)
            {
                // Name lookup ignores case, as GetParameterValue does.
                return this.parameters.Any(s => s.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            }

            /// <summary>
            /// Checks wheher there is a section by that name.
            /// </summary>
            /// <param name="name">The section name.</param>
            /// <returns>true if a section by the given name exists, false otherwise.</returns>
            public bool ContainsSection(string name)
            {
                return this.sections.Any(s => s.Name == name);
            }

            /// <summary>
            /// Gets a section by name.
            /// </summary>
            /// <param name="name">The section name.</param>
            /// <returns>MohidSection.</returns>
            public MohidSection GetSection(string name)
            {
                // Single throws when the section is missing or appears more than once, so callers
                // check ContainsSection first.
                return this.sections.Single(s => s.Name == name);
            }

            /// <summary>
            /// Gets the value of a parameter as a string.
            /// </summary>
            /// <param name="parameterName">Name of the parameter.</param>
            /// <returns>System.String.</returns>
            /// <exception cref="System.IO.InvalidDataException"></exception>
            public string GetParameterValue(string parameterName)
            {
                // SingleOrDefault throws if the same name appears twice in any casing, so
                // duplicate parameters fail the load.
                var param = this.parameters.SingleOrDefault(p => p.Name.Equals(parameterName, StringComparison.InvariantCultureIgnoreCase));
                if (param == null)
                {
                    throw new InvalidDataException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportParameterNotFound, parameterName));
                }

                return param.StringValue;
            }
        }

        /// <summary>
        /// Represents a Mohid File Section.
        /// </summary>
        class MohidSection
        {
            /// <summary>
            /// The section data in raw string format
            /// </summary>
            private readonly List<string> data;

            /// <summary>
            /// Initializes a new instance of the <see cref="MohidSection" /> class.
            /// </summary>
            /// <param name="sectionName">Name of the section.</param>
            public MohidSection(string sectionName)
            {
                this.Name = sectionName;
                this.data = new List<string>();
            }

            /// <summary>
            /// Gets the section name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// The section data.
            /// </summary>
            public string[] Data
            {
                get { return this.data.ToArray(); }
            }

            /// <summary>
            /// Gets the data as an array of doubles.
            /// </summary>
            /// <returns>System.Double[].</returns>
            public double[] Get1DArrayOfDouble()
            {
                var result = new List<double>();
                foreach (var value in this.data)
                {
                    // Each data line must hold exactly one number; a line with several values
                    // throws here.
                    result.Add(double.Parse(value, CultureInfo.InvariantCulture));
                }

                return result.ToArray();
            }

            /// <summary>
            /// Gets the data as a Location array.
            /// </summary>
            /// <returns>Location[] containing the Locations taken from the raw file lines</returns>
            /// <exception cref="System.NotSupportedException">Location section values not matching expected pattern.</exception>
            public Location[] GetArrayOfLocation()
            {
                var result = new List<Location>();

                foreach (string line in this.data)
                {
                    var nums = ParseDoubles(line);
                    if (nums.Length != 2)
                    {
                        throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.GridImportMismatchedLocation, line));
                    }

                    // File lines list x then y, while Location takes latitude first, hence the
                    // swapped order.
                    result.Add(new Location(nums[1], nums[0]));
                }

                return result.ToArray();
            }

            /// <summary>
            /// Appends a line to the section data.
            /// </summary>
            /// <param name="line">The line.</param>
            public void AppendLineData(string line)
            {
                this.data.Add(line);
            }
        }

        #endregion
    }
}
