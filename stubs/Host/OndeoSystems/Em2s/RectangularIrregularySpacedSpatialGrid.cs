// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

namespace OndeoSystems.Em2s
{
    /// <summary>A rectangular grid with a width per column and a height per row.</summary>
    public class RectangularIrregularySpacedSpatialGrid : RectangularSpatialGrid
    {
        /// <summary>Gets or sets the width of each column interval.</summary>
        public Collection<double> HorizontalIncrements { get; set; } = [];

        /// <summary>Gets or sets the height of each row interval.</summary>
        public Collection<double> VerticalIncrements { get; set; } = [];

        public override double[] GetHorizontalEdges() => Edges(HorizontalFirstPoint, HorizontalIncrements, Columns);

        public override double[] GetVerticalEdges() => Edges(VerticalFirstPoint, VerticalIncrements, Rows);

        private static double[] Edges(double first, IList<double> increments, int count)
        {
            var edges = new double[count + 1];
            edges[0] = first;
            for (int i = 0; i < count; i++)
            {
                edges[i + 1] = edges[i] + increments[i];
            }

            return edges;
        }
    }
}
