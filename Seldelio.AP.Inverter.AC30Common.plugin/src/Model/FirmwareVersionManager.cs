using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Seldelio.AP.Common;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Loads a bundled XML list of firmware versions, each with one application per industry, and
    /// answers which default project name and version apply to a given firmware string.
    /// </summary>
    public class FirmwareVersionManager : IFirmwareVersionManager3
    {
        Dictionary<string, List<Project>> SupportedFirmwares = new Dictionary<string, List<Project>>();

        List<string> fwVersions = new List<string>();
        public IEnumerable<string> FwVersions { get { return fwVersions; } }

        private Version maxFirmwareVersion = new Version(0, 0, 0, 0);

        XDocument firmwareDoc;
        private string defaultFwVersion;
        public string DefaultFwVersion { get { return defaultFwVersion; } }

        private bool disableLoginIfNotFirmwareSupported = true; // default value is disabled for AC30
        public bool DisableLoginIfNotFirmwareSupported { get { return disableLoginIfNotFirmwareSupported; } set { disableLoginIfNotFirmwareSupported = value; } }

        public FirmwareVersionManager(Stream resourceStream)
        {
            try
            {
                firmwareDoc = XDocument.Load(resourceStream);

                // Any missing element or attribute throws and lands in the outer catch, so
                // firmwares read before the failure stay registered and DefaultFwVersion stays
                // null.
                foreach (var firmware in firmwareDoc.Element("Versions").Elements("Firmware"))
                {
                    List<Project> projects = new List<Project>();
                    foreach (var project in firmware.Elements("Application"))
                    {
                        Project p = new Project()
                        {
                            ApplicationName = project.Attribute("name").Value,
                            ApplicationVersion = project.Attribute("projectVersion").Value,
                            Industry = project.Attribute("industry").Value
                        };

                        projects.Add(p);
                    }

                    // Dictionary.Add throws on a duplicate version attribute, which stops loading
                    // at that entry.
                    SupportedFirmwares.Add(firmware.Attribute("version").Value, projects);
                    fwVersions.Add(firmware.Attribute("version").Value);

                    try
                    {
                        // Versions that do not parse as System.Version are still listed as
                        // supported but never become the maximum.
                        Version firmwareVersion = Version.Parse(firmware.Attribute("version").Value);

                        if (firmwareVersion > maxFirmwareVersion)
                        {
                            maxFirmwareVersion = firmwareVersion;
                        }
                    }
                    catch
                    {
                    }
                }

                // Read after the loop, so any failure inside the loop leaves this null.
                defaultFwVersion = firmwareDoc.Element("Versions").Attribute("DefaultFwVersion").Value;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        private class Project
        {
            public string Industry { get; set; }
            public string ApplicationName { get; set; }
            public string ApplicationVersion { get; set; }
        }

        public bool IsFirmwareSupported(string firmware)
        {
            // The second lookup repeats the first, so the result is simply whether the exact
            // string is a key.
            bool result = SupportedFirmwares.ContainsKey(firmware);

            if (result)
                return true;

            return SupportedFirmwares.ContainsKey(firmware);
        }

        public string GetDefaultProjectName(string firmware)
        {
            // Industry comparison below ignores case, so "general purpose" would match as well.
            return GetDefaultProjectName(firmware, "General Purpose");
        }

        /// <summary>
        /// Returns the default project name for a supplied firmware version
        /// </summary>
        /// <param name="firmware">The firmware version</param>
        /// <param name="industry">The industry type - will default to General Purpose.</param>
        public string GetDefaultProjectName(string firmware, string industry)
        {
            if (firmware != null)
            {
                if (SupportedFirmwares.ContainsKey(firmware))
                {
                    foreach (var project in SupportedFirmwares[firmware])
                    {
                        if (project.Industry.ToUpperInvariant() == industry.ToUpperInvariant())
                        {
                            return project.ApplicationName;
                        }
                    }
                }
                else
                {
                    // Turns tags such as "DEV" or "REL" into digits and then strips everything but
                    // digits and dots, so a string with a suffix still reduces to a parseable
                    // major.minor pair.
                    firmware = firmware.ToUpperInvariant().Replace("DEV", "1");
                    firmware = firmware.ToUpperInvariant().Replace("REL", "1");
                    firmware = Regex.Replace(firmware, @"[^\d\.]", string.Empty);
                    try
                    {
                        // This checks for none AC30 firmware versions - where only Maj, Min versions are available
                        Version version = new Version(int.Parse(firmware.Split('.')[0]), int.Parse(firmware.Split('.')[1]));
                        // Falls back to the closest listed firmware; any failure here, including a
                        // key the dictionary lacks, returns empty through the catch.
                        Version matchedVersion = GetMaxSupportedVersionForMajMinVersion(version);

                        foreach (var project in SupportedFirmwares[matchedVersion.ToString()])
                        {
                            if (project.Industry.ToUpperInvariant() == industry.ToUpperInvariant())
                            {
                                return project.ApplicationName;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                foreach (var project in SupportedFirmwares[maxFirmwareVersion.ToString()])
                {
                    if (project.Industry.ToUpperInvariant() == industry.ToUpperInvariant())
                    {
                        return project.ApplicationName;
                    }
                }
            }

            // Empty means no firmware matched or no application for the industry.
            return string.Empty;
        }

        private Version GetMaxSupportedVersionForMajMinVersion(Version version)
        {
            Version matchedVersion = new Version(0,0);
            Version maxVersion = new Version(0,0);
            // Starts high so the first listed version always replaces it.
            Version minVersion = new Version(9999, 0); // Stupid version to get compare against later

            foreach (string supportedVer in SupportedFirmwares.Keys)
            {
                Version supportedVersion = new Version(0, 0);
                try
                {
                    // An unparseable key stays 0.0 and can therefore become the minimum.
                    supportedVersion = new Version(supportedVer);
                    
                }
                catch
                {
                }

                if ( supportedVersion > maxVersion )
                {
                    maxVersion = supportedVersion;
                }

                if (supportedVersion < minVersion)
                {
                    minVersion = supportedVersion;
                }

                if (supportedVersion.Major == version.Major && supportedVersion.Minor == version.Minor)
                {
                    if (supportedVersion > matchedVersion )
                    {
                        matchedVersion = supportedVersion;
                    }
                }
            }

            // check to see if we have found a valid firmware
            if (matchedVersion.Major == 0)
            {
                //First try max version matched
                if (version > maxVersion)
                {
                    matchedVersion = maxVersion;
                }
                else
                {
                    matchedVersion = minVersion;
                }
            }

            return matchedVersion;
        }

        public string GetDefaultProjectVersion(string firmware)
        {
            return GetDefaultProjectVersion(firmware, "General Purpose");
        }

        public string GetDefaultProjectVersion(string firmware, string industry)
        {
            // Unlike the name lookup, only an exact firmware key is accepted, and a null firmware
            // throws.
            if (SupportedFirmwares.ContainsKey(firmware))
            {
                foreach (var project in SupportedFirmwares[firmware])
                {
                    if (project.Industry.ToUpperInvariant() == industry.ToUpperInvariant())
                    {
                        return project.ApplicationVersion;
                    }
                }
            }

            return string.Empty;
        }

    }
}
