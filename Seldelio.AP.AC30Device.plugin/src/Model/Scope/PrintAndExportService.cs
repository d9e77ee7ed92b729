/*
 * Turns scope chart data and on-screen WPF elements into output: a CSV file, a bitmap file or a
 * printed page. ExportToExcel merges the samples of every channel into one table keyed and sorted
 * by timestamp, with one column per channel, then asks for a file name and writes it.
 * ExportElementToBitmap and Print share the same rendering step: the element is drawn through a
 * VisualBrush into a RenderTargetBitmap sized from its current layout size. One method saves that
 * bitmap as BMP, the other scales it onto the printer's page. No state is kept between calls, and
 * each call opens its own dialog.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Seldelio.AP.Common.Scope;
using System.IO;

namespace Seldelio.AP.AC30Device.plugin.Model.Scope
{
    /// <summary>
    /// Service class that exports the provided Chart data to excel or converts the given framework element 
    /// to a bitmap. Also prints the objects.
    /// </summary>
    public class PrintAndExportService : IWpfPrintAndExportService
    {
        /// <summary>
        /// Exports the scope data to a excel csv file
        /// </summary>
        /// <param name="chartData">Dictionary, Key in the dictionary is the title of channels and the value is list of chart data</param>
        public void ExportToExcel(Dictionary<string, List<IChartDataObject>> chartData)
        {
            // The channel count sets the column range 1..maxChannel used for both the header and
            // the rows.
            int maxChannel = chartData.Count;
            SortedDictionary<TimeSpan, CsvData> sortedDictionary = new
                SortedDictionary<TimeSpan, CsvData>();

            // The column number is 1-based and follows the dictionary's enumeration order, which
            // the header loop below repeats so that names line up with values.
            int i = 1;
            foreach (KeyValuePair<string, List<IChartDataObject>> item in chartData)
            {                
                foreach (IChartDataObject chart in item.Value)
                {
                    // Samples from different channels at the same timestamp share one row. For
                    // example, channel 1 at 0.5 s with value 2 and channel 2 at 0.5 s with value 3
                    // become the row "00:00:00.5000000,2,3".
                    if (!sortedDictionary.ContainsKey(chart.TimeStamp))
                    {
                        CsvData data = new CsvData();
                        data.Values.Add(i, chart.Value);
                        sortedDictionary.Add(chart.TimeStamp, data);
                    }
                    else
                    {
                        // A second sample from the same channel at an already-seen timestamp makes
                        // Add throw, because the column key already exists in that row.
                        sortedDictionary[chart.TimeStamp].Values.Add(i, chart.Value);
                    }
                }
                i++;
            }


            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "CSV Files(*.csv)|*.csv|All(*.*)|*";
            // The table is built before the dialog opens, so cancelling discards it. A null result
            // counts as cancel.
            var result = dlg.ShowDialog();
            if (result.GetValueOrDefault())
            {
                string fileName = dlg.FileName;
                StringBuilder builder = new StringBuilder();
                builder.Append("TimeStamp");
                builder.Append(",");
                int count = 1;
                foreach (KeyValuePair<string, List<IChartDataObject>> item in chartData)
                {
                    builder.Append(item.Key);
                    // Names are separated by commas, and a line break follows the last one. With
                    // no channels the header stays "TimeStamp," with no line break and no rows.
                    if (count < maxChannel)
                    {
                        builder.Append(",");
                    }
                    else
                    {
                        builder.AppendLine();
                    }
                    count++;
                }
                foreach (KeyValuePair<TimeSpan, CsvData> item in sortedDictionary)
                {
                    builder.Append(item.Key);
                    builder.Append(",");
                    for (int j = 1; j <= maxChannel; j++)
                    {
                        // A channel with no sample at this timestamp, or a null value, leaves an
                        // empty cell, but its separator is still written so the columns stay
                        // aligned.
                        if (item.Value.Values.ContainsKey(j))
                        {
                            // Invariant culture keeps '.' as the decimal mark so it never collides
                            // with the comma separator.
                            builder.Append(item.Value.Values[j]?.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        if (j < maxChannel)
                        {
                            builder.Append(",");
                        }
                        else
                        {
                            builder.AppendLine();
                        }
                    }
                }


                // An existing file with this name is overwritten.
                File.WriteAllText(fileName, builder.ToString());
            }

        }

        /// <summary>
        /// Exports the given UI element to a bitmap file
        /// </summary>
        /// <param name="frameWorkElement">UI application element</param>
        public void ExportElementToBitmap(object frameWorkElement)
        {
            var element = frameWorkElement as FrameworkElement;

            double actualHeight = element.ActualHeight;
            double actualWidth = element.ActualWidth;

            // At 96 dpi one device-independent unit equals one pixel, so the bitmap size is
            // ActualWidth × ActualHeight with the fractions cut off by the cast.
            double dpi = 96d;

            RenderTargetBitmap rtb = new RenderTargetBitmap((Int32)actualWidth,
                    (Int32)actualHeight, dpi, dpi, System.Windows.Media.PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Drawing through a brush at the origin means the element's offset inside its
                // parent does not shift or clip the captured image.
                VisualBrush vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new Point(), new
                    System.Windows.Size(actualWidth, actualHeight)));
            }
            rtb.Render(dv);

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Bitmap Files(*.bmp)|*.bmp|All(*.*)|*";
            var result = dlg.ShowDialog();
            if (result.GetValueOrDefault())
            {
                string fileName = dlg.FileName;
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    BitmapEncoder encoder = new BmpBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(stream);
                }

            }

        }

        public void Print(object frameWorkElement)
        {
            var element = frameWorkElement as FrameworkElement;

            double actualHeight = element.ActualHeight;
            double actualWidth = element.ActualWidth;

            double dpi = 96d;

            RenderTargetBitmap rtb = new RenderTargetBitmap((Int32)actualWidth,
                    (Int32)actualHeight, dpi, dpi, System.Windows.Media.PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new Point(), new
                    System.Windows.Size(actualWidth, actualHeight)));
            }
            rtb.Render(dv);

            try
            {
                PrintDialog pDialog = new PrintDialog();
                // Landscape is set on the ticket before the capabilities are queried, so the
                // imageable area is measured for that orientation.
                pDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                System.Printing.PrintCapabilities capabilities =
                   pDialog.PrintQueue.GetPrintCapabilities(pDialog.PrintTicket);
                if (pDialog.ShowDialog().GetValueOrDefault())
                {
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        // Width and height are scaled independently, so the image is stretched to
                        // fill the page. For example, an imageable width of 1000 and a bitmap
                        // width of 500 give a scale of 2, and the image is drawn 960 wide starting
                        // at x=20, which leaves 20 units on each side.
                        double widthScale = capabilities.PageImageableArea.ExtentWidth / rtb.Width;
                        double heightScale = capabilities.PageImageableArea.ExtentHeight / rtb.Height;
                        drawingContext.DrawImage(rtb, new Rect(20, 20,
                            (rtb.Width * widthScale) - 40,
                            (rtb.Height * heightScale) - 40));
                    }
                    pDialog.PrintVisual(drawingVisual, "AC30 Scope Print");
                }
            }
            catch (MissingMethodException ex)
            {
                // Only this exception type is caught and reported to the user; any other failure
                // propagates to the caller.
                MessageBox.Show(ex.Message + ". A Security Update for Microsoft .NET Framework 4.6 (KB3136000) is installed and creates a printing problem. You can choose to remove this security update as a workaround or create a bitmap and print from that.");
            }

        }
        /// <summary>
        /// One row of the csv export
        /// </summary>
        internal class CsvData : IComparer<CsvData>
        {
            /// <summary>
            /// Keys are the 1-based channel columns, and a null value is written as an empty cell.
            /// </summary>
            public CsvData()
            {
                Values = new Dictionary<int, float?>();
            }
            /// <summary>
            /// X-Coordinate
            /// </summary>
            public TimeSpan TimeStamp { get; set; }
            /// <summary>
            /// Y-Coordinate
            /// Index is the channel number
            /// </summary>
            public Dictionary<int, float?> Values { get; set; }

            public int Compare(CsvData x, CsvData y)
            {
                if (x.TimeStamp == y.TimeStamp) return 0;
                else if (x.TimeStamp > y.TimeStamp) return 1;
                else return -1;
            }
        }
    }
}
