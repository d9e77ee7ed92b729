/*
 * Downloads a binary trace from a drive over HTTP and appends its samples to chart lines. The
 * stream is a run of records, each a 4-byte time followed by one 4-byte value per channel, every
 * field being the big-endian bit pattern of a single-precision float. Each value is added to the
 * line at its channel index, at that record's time.
 */
using Steema.TeeChart.WPF.Styles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Net;

namespace Seldelio.AP.Scope.Plugin
{
    class HighSpeedDriveData
    {
        private float minTime = -1;

        public void GetDataFromDrive(Int32 numberOfChannels, String ipAddress, List<Line> lines)
        {
            //Read data from drive via TraceBin file.
            try
            {
                WebResponse response = WebRequest.Create(@"http://" + ipAddress + "/restricted/trace.bin").GetResponse();

                // Any failure in the request or the reading is swallowed, leaving lines with
                // whatever points were already added.
                ReadFromStream(lines, response.GetResponseStream(), numberOfChannels);
            }
            catch
            {

            }
        }

        private void ReadFromStream(List<Line> lines, Stream fs, int numberOfChannels)
        {
            BinaryReader br = new BinaryReader(fs);
            Int32 position = 0;
            String hexText = "";

            byte byteRead;
            Boolean finished = false;
            while (!finished)
            {
                try
                {
                    for (int j = 1; j < 5; j++)
                    {
                        byteRead = br.ReadByte();
                        hexText = hexText + byteRead.ToString("X2");
                        position++;
                    }

                    float time = HexToFloat(hexText);
                    // minTime starts at -1 as unset and then holds the smallest time seen, carried
                    // across calls on the same instance.
                    if (this.minTime < 0)
                    {
                        this.minTime = time;
                    }
                    else if (time < this.minTime)
                    {
                        this.minTime = time;
                    }
                    hexText = "";

                    for (int j = 0; j <= numberOfChannels - 1; j++)
                    {
                        for (int i = 1; i < 5; i++)
                        {
                            byteRead = br.ReadByte();
                            hexText = hexText + byteRead.ToString("X2");
                            position++;
                        }
                        // lines needs at least numberOfChannels entries; an index error, like the
                        // end of the stream, ends reading, so a record cut short keeps only the
                        // channels read before it.
                        lines[j].Add(time, HexToFloat(hexText));
                        hexText = "";
                    }
                }
                catch
                {
                    // ReadByte throws at the end of the stream, which is the normal way this loop
                    // stops.
                    finished = true;
                }
            }
            br.Close();
        }

        private static float HexToFloat(string hexString)
        {
            // The hex text is parsed as an unsigned integer and its bits reinterpreted as a float,
            // so bytes 3F 80 00 00 give 1.0.
            return BitConverter.ToSingle(BitConverter.GetBytes(UInt32.Parse(hexString, System.Globalization.NumberStyles.AllowHexSpecifier)), 0);
        }
    }
}
