/*
 * Chooses a template for a parameter sync mode. Both "same as" states use the plain text template,
 * NewSavedToProject uses the drive-to-project one and NewProjectToDrive uses the project-to-drive
 * one.
 */
using System.Windows;
using System.Windows.Controls;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class ParameterSyncModeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate DriveToProjectTemplate { get; set; }
        public DataTemplate ProjectToDriveTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // If the item is null or not a ParameterSyncMode, the cast throws and the catch
            // returns TextTemplate; enum values not listed also get TextTemplate.
            try
            {
                Seldelio.AP.Common.ParameterSyncMode syncMode = (Seldelio.AP.Common.ParameterSyncMode)item;
                switch (syncMode)
                {
                    case Seldelio.AP.Common.ParameterSyncMode.SameAsDrive:
                    case Seldelio.AP.Common.ParameterSyncMode.SameAsProject:
                        return TextTemplate;
                    case Seldelio.AP.Common.ParameterSyncMode.NewSavedToProject:
                        return DriveToProjectTemplate;
                    case Seldelio.AP.Common.ParameterSyncMode.NewProjectToDrive:
                        return ProjectToDriveTemplate;
                    default:
                        return TextTemplate;
                }
            }
            catch
            {
            }
            return TextTemplate;
        }
    }
}
