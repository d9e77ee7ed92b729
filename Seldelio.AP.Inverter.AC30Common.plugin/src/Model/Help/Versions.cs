namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Help
{
   /// <summary>
   /// A version given component by component, e.g. "1.2.3"; components not given are null.
   /// </summary>
   class ExactVersion : AbstractVersion
   {
      public ExactVersion(int major, int minor, int? build = null, int? revision = null)
      {
         Major = major;
         Minor = minor;
         Build = build;
         Revision = revision;
      }

      public int Major { get; private set; }

      public int Minor { get; private set; }

      public int? Build { get; private set; }

      public int? Revision { get; private set; }
   }

   /// <summary>
   /// The newest version that starts with the given components, e.g. "1.2.*"; with none, the
   /// newest version of all.
   /// </summary>
   class NewestVersion : AbstractVersion
   {
      public NewestVersion(params int[] leadingComponents)
      {
         LeadingComponents = leadingComponents;
      }

      public int[] LeadingComponents { get; private set; }
   }

   /// <summary>
   /// The same version as the container, written "=".
   /// </summary>
   class SameAsContainerVersion : AbstractVersion
   {
   }
}
