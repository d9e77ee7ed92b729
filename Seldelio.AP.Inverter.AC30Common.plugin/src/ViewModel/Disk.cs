using System.Windows.Media;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    /// <summary>
    /// One drive entry in the drive list.
    /// </summary>
    public class Disk
    {
        #region Properties
        public string DiskName { get; set; }

        /// <summary>
        /// Local disk "C"
        /// </summary>
        public string DiskVolume { get; set; }

        /// <summary>
        /// If disk is floppy, CD, DVD Ram,usb etc...
        /// </summary>
        public ImageSource IconPath { get; set; }

        public bool IsEnabled { set; get; }
        #endregion

        #region Constructors
        public Disk(string iconPath, string diskName, string diskVolume)
        {
            DiskName = diskName;
            DiskVolume = diskVolume;
            IsEnabled = true;

            ImageSourceConverter imageSourceConverter = new ImageSourceConverter();
            try
            {
                // The icon path is relative to this assembly's component root. "Icons/x.png"
                // becomes ".../Seldelio.AP.Inverter.AC30Common.plugin;component/Icons/x.png". If
                // conversion fails, IconPath stays null and the disk is still listed.
                IconPath = (ImageSource)imageSourceConverter.ConvertFromString("pack://application:,,,/Seldelio.AP.Inverter.AC30Common.plugin;component/" + iconPath);
            }
            catch { }
        }
        #endregion
    }
}
