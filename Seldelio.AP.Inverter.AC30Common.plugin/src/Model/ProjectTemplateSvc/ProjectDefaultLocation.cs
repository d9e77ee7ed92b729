using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Options;

using Seldelio.AP.Common.ProjectTemplates;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc
{
    public class ProjectDefaultLocation : IProjectDefaultLocation
    {
        /// <summary>
        /// Options folder in registry.
        /// </summary>
        readonly string SUB_KEY = "{A45C4DEC-304A-491c-BB07-0413896AA152}";

        readonly string NEW_PROJECT_LOCATIONS = "NewProjectLocations";

        public ProjectDefaultLocation()
        {
            // Null entries can be present in the stored list. They are removed once here, and the
            // getter filters them as well.
            RemoveNulls();
        }

        public List<string> NewProjectLocations
        {
            get
            {
                List<string> existingLocations = new List<string>();
                foreach (var location in _NewProjectLocations)
                {
                    if (location != null)
                    {
                        // Only folders that still exist on disk are returned. Stale entries stay
                        // in storage, so the list can be shorter than the stored count.
                        if (Directory.Exists(location.ToString()))
                        {
                            existingLocations.Add(location.ToString());
                        }
                    }
                }

                return existingLocations;
            }
        }

        private ArrayList _NewProjectLocations
        {
            get
            {
                if (!(OptionKey.HasValue(NEW_PROJECT_LOCATIONS, typeof(ArrayList))))
                {
                    // The option key is created on first access. Each call returns the stored
                    // ArrayList, so changes to it change the option in place.
                    OptionKey[NEW_PROJECT_LOCATIONS] = new ArrayList();
                }
                return (ArrayList)OptionKey[NEW_PROJECT_LOCATIONS];
            }
        }


        public void AddNewProjectLocation(String stLocation)
        {

            // Paths under a "\pdq\temp" folder are never recorded as recent locations.
            if (stLocation.ToLowerInvariant().Contains("\\pdq\\temp"))
                return;


            ArrayList locations = _NewProjectLocations;

            const int iLIMIT = 32;


            //first, make sure it knows about the one we're using right now
            int i;
            for (i = locations.Count - 1; i >= 0; i--)
            {
                // The comparison ignores case, so "C:\X" and "c:\x" are treated as one entry. Only
                // the first match found is removed, searching from the end.
                if (String.Compare(stLocation, (string)locations[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    //remove it it's already in the list somewhere
                    locations.RemoveAt(i);
                    break;
                }
            }

            //add it at the top
            locations.Insert(0, stLocation);

            // Make sure we only have 32 items
            while (locations.Count > iLIMIT)
            {
                locations.RemoveAt(locations.Count - 1);
            }
        }

        public void DeleteNewProjectLocation(String stLocation)
        {
            ArrayList locations = _NewProjectLocations;
            int i;
            for (i = locations.Count - 1; i >= 0; i--)
            {
                if (String.Compare(stLocation, (string)locations[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    //remove it it's already in the list somewhere
                    locations.RemoveAt(i);
                    break;
                }
            }
        }

        #region Implementation

        private IOptionKey OptionKey
        {
            get
            {
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
            }
        }


        private void RemoveNulls()
        {
            var locations = _NewProjectLocations;

            for (int i = locations.Count - 1; i >= 0; i--)
            {
                if (locations[i] == null)
                {
                    locations.RemoveAt(i);
                }
            }
        }

        #endregion Implementation
    }
}
