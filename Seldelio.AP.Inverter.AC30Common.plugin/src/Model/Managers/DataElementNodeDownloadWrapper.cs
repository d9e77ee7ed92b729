using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Managers
{
   /// <summary>
   /// Small helper class that wraps the IDataElementNode together with download information.
   /// </summary>
   public class DataElementNodeDownloadWrapper
   {
      /// <summary>
      /// Sets or gets the high level AP data element node.
      /// </summary>
      public IDataElementNode3 DataElementNode { get; set; }

      /// <summary>
      /// Report key for this wrapper; it is read from the wrapped node on every access, so it
      /// throws if DataElementNode is null.
      /// </summary>
      public long ParameterTag
      {
         get
         {
            return DataElementNode.ParameterId;
         }
      }

      /// <summary>
      /// Gets or sets the download mode of that IDataElementNode.
      /// </summary>
      public DataElementNodeDownloadMode DownloadMode { get; set; }

      /// <summary>
      /// Constructor wrapping the given data element node.
      /// </summary>
      public DataElementNodeDownloadWrapper(IDataElementNode3 dataElementNode) : base()
      {
         // The download mode is left at its default value until set by the caller.
         DataElementNode = dataElementNode;
      }
   }
}
