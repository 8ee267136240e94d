/*
 * Writes scalar or 2D-vector samples to a text file as a time series. The file has a header with
 * the series name and the first sample's date. Then comes one line per valid sample, holding its
 * offset in whole seconds from that first sample, followed by its value or its X and Y. Both
 * overloads share the header builder and the begin and end markers, and differ only in the columns
 * they write.
 */
using OndeoSystems.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using OndeoSystems.Em2s.Core;

namespace BriraTra.Selnoren.Mohid.Project
{
    public class MohidTimeSeriesFile
    {
        private readonly string name;

        public MohidTimeSeriesFile(string name)
        {
            this.name = name;
        }

        public void SaveDataSamples(IEnumerable<DataSample<double>> dataSamples, string fileName)
        {
            // The reference time is the first sample even when that sample is invalid or missing
            // and so is not written; an empty sequence makes First throw.
            var firstDataSampleTime = dataSamples.First().Time;
            var text = new StringBuilder();
            BuildHeader(text, firstDataSampleTime);
            text.AppendLine("<BeginTimeSerie>");
            foreach (var dataSample in dataSamples.Where(d => d.IsValidAndNotMissing()))
            {
                // Convert.ToInt32 rounds to the nearest whole second, ties to even: 2.5 s gives 2
                // and 3.5 s gives 4. Offsets beyond the Int32 range throw OverflowException.
                text.AppendLine(String.Format(CultureInfo.InvariantCulture, "{0} {1}",
                      Convert.ToInt32((dataSample.Time - firstDataSampleTime).TotalSeconds), dataSample.Value));
            }
            text.AppendLine("<EndTimeSerie>");

            // Overwrites any existing file at that path.
            File.WriteAllText(fileName, text.ToString());
        }

        public void SaveDataSamples(IEnumerable<DataSample<Vector2D>> dataSamples, string fileName)
        {
            var firstDataSampleTime = dataSamples.First().Time;
            var text = new StringBuilder();
            BuildHeader(text, firstDataSampleTime);
            text.AppendLine("<BeginTimeSerie>");
            // Invalid or missing samples are left out, as in the scalar overload.
            foreach (var dataSample in dataSamples.Where(d => d.IsValidAndNotMissing()))
            {
                text.AppendLine(String.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
                    Convert.ToInt32((dataSample.Time - firstDataSampleTime).TotalSeconds), dataSample.Value.X, dataSample.Value.Y));
            }
            text.AppendLine("<EndTimeSerie>");
              
            File.WriteAllText(fileName, text.ToString());
        }

        private void BuildHeader(StringBuilder builder, DateTime firstDataSampleTime)
        {
            builder.AppendLine("TIME_UNITS                     : SECONDS");
            // The start date is written as year, month, day, hour, minute and second separated by
            // spaces; it is the zero point of the offsets.
            builder.AppendLine(String.Format(CultureInfo.InvariantCulture, "SERIE_INITIAL_DATA             : {0:yyyy MM dd HH mm ss}", firstDataSampleTime));
            builder.AppendLine(String.Format(CultureInfo.InvariantCulture, "NAME                           : {0}", name));
            // The coordinates are fixed at zero.
            builder.AppendLine("COORD_X                        : 0");
            builder.AppendLine("COORD_Y                        : 0");
        }
    }
}
