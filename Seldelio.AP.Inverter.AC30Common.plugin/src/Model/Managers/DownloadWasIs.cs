using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Managers
{
   /// <summary>
   /// Container for storing values of one data element node before handling and after downloading (as well as after upload) was finished.
   /// </summary>
   public class DownloadWasIs : IDownloadWasIs
   {
      /// <summary>
      /// Gets the parameterID.
      /// </summary>
      public long ParameterId { get; set; }

      /// <summary>
      /// Gets the name, that is visible in UI for user as defined in the taskOption (e.g. grayed information node)
      /// </summary>
      public string VisibleName { get; set; }

      /// <summary>
      /// Path of the node inside the structure tree.
      /// </summary>
      public string PathName { get; set; }

      /// <summary>
      /// Adapter synchronization
      /// </summary>
      public ParameterSyncMode ParameterSyncMode { get; set; }

      /// <summary>
      /// Value in IsaVisu.
      /// </summary>
      public object ProjectWas { get; set; }

      /// <summary>
      /// Value in IsaVisu after downloading has finished.
      /// </summary>
      public object ProjectIs { get; set; }

      /// <summary>
      /// Value in the physical drive before drive started downloading.
      /// </summary>
      public object DriveWas { get; set; }

      /// <summary>
      ///  Value in the physical drive after uploading or donwloading has finished.
      /// </summary>
      public object DriveIs { get; set; }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="node">Data element node for that the was is question is to be stored.</param>
      public DownloadWasIs(IDataElementNode3 node)
      {
         ParameterId = node.ParameterId;
         VisibleName = node.VisibleName;
         PathName = node.PathName;
         ParameterSyncMode = node.ParameterSyncMode;
         // The project value is taken from the node at construction, so it reflects the state
         // before handling starts; ProjectIs is left unset here.
         ProjectWas = node.Value;
         // The drive value recorded at login stands as the drive value before download; DriveIs
         // stays unset until filled after transfer.
         DriveWas = node.ValueInDriveAtLogin;
      }
   }
}
