using System.Collections.Generic;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Managers
{
   /// <summary>
   /// This class summarizes a download report after a download finished.
   /// </summary>
   public class DownloadReport
   {
      /// <summary>
      /// One entry per parameter id, so a parameter appears only once in the report.
      /// </summary>
      private readonly Dictionary<long, IDownloadWasIs> driveDownloadWasIsReport = new Dictionary<long, IDownloadWasIs>();

      /// <summary>
      /// Gets the target Drive's DownloadWasIsReport
      /// </summary>
      public Dictionary<long, IDownloadWasIs> DriveDownloadWasIsReport { get { return driveDownloadWasIsReport; } }

      internal void Add(IDownloadWasIs wasIs)
      {
         // The first entry for a parameter id wins; later entries with the same id are ignored
         // rather than replacing it or throwing.
         if (!driveDownloadWasIsReport.ContainsKey(wasIs.ParameterId))
         {
             driveDownloadWasIsReport.Add(wasIs.ParameterId, wasIs);
         }
      }
   }
}
