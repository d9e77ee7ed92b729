/*
 * Chooses which of three templates shows a drive sync mode value: Project uses the plain text
 * template, InverterList the drive-to-project one and DriveList the project-to-drive one.
 */
using System.Windows;
using System.Windows.Controls;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Resources
{
    public class DriveSyncModeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate DriveToProjectTemplate { get; set; }
        public DataTemplate ProjectToDriveTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // An item that is not a DriveSyncMode, including null, makes the cast throw, and the
            // catch then falls back to TextTemplate; enum values not listed get TextTemplate as
            // well.
            try
            {
                Seldelio.AP.Common.DriveSyncMode syncMode = (Seldelio.AP.Common.DriveSyncMode)item;
                switch (syncMode)
                {
                    case Seldelio.AP.Common.DriveSyncMode.Project:
                        return TextTemplate;
                    case Seldelio.AP.Common.DriveSyncMode.InverterList:
                        return DriveToProjectTemplate;
                    case Seldelio.AP.Common.DriveSyncMode.DriveList:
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
