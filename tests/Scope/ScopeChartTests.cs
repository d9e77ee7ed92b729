/*
 * Checks that HighSpeedDriveData reads trace samples from a stub drive over loopback TCP and fills
 * the scope's chart lines. In each sample, the first float becomes X and the following floats
 * become Y of each line in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.DeviceEditor;
using Seldelio.AP.Scope.Plugin;
using Seldelio.Stubs.Drive;
using Steema.TeeChart.WPF.Styles;
using Xunit;

namespace Seldelio.Tests.Scope
{
    public class ScopeChartTests
    {
        /// <summary>
        /// The drive's trace.bin holds samples of a time and one value per channel, big-endian
        /// floats.
        /// </summary>
        [Fact]
        public void TraceFromTheDriveFillsTheScopeLines()
        {
            // One Line per value channel, matching the count passed to GetDataFromDrive.
            var lines = new List<Line> { new Line(), new Line() };
            int port = FreePort();
            using (var drive = new Drive("127.0.0.1", port))
            {
                drive.TraceSamples.Add(new[] { 0.25f, 1f, -2f });
                drive.TraceSamples.Add(new[] { 0.5f, 3f, 4.5f });
                drive.Start();

                // The read stays inside the using block so the stub drive is still serving.
                new HighSpeedDriveData().GetDataFromDrive(2, "127.0.0.1:" + port, lines);
            }

            // Floats widen to doubles, and these values are exact in binary, so equality holds.
            Assert.Equal(new[] { 0.25, 0.5 }, Enumerable.Range(0, lines[0].Count).Select(i => lines[0][i].X));
            Assert.Equal(new[] { 1.0, 3.0 }, Enumerable.Range(0, lines[0].Count).Select(i => lines[0][i].Y));
            Assert.Equal(new[] { -2.0, 4.5 }, Enumerable.Range(0, lines[1].Count).Select(i => lines[1][i].Y));
        }

        private static int FreePort()
        {
            // Binding port 0 makes the OS pick an unused port, which is read back and released for
            // the stub drive.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
