namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Help
{
    /// <summary>
    /// Enum to allow the creation of a new library or project node to indicate the 
    /// state of the corresponding documentation
    /// </summary>
    public enum DocumentationInfoMode
	{
		/// <summary>
		/// Plugin documentation is up to date (most common scenario)
		/// </summary>
		Normal,
		/// <summary>
		/// A new project is being created
		/// </summary>
		Creating,
		/// <summary>
		/// Documentation needs to be recreated
		/// </summary>
		Recreating,
		/// <summary>
		/// There is no documentation required - this is typical for libraries (as opposed to projects)
		/// </summary>
		NoDocumentation,
        /// <summary>
        /// Indicates that the HTML project has nothing to do, because there is a newer library available.
        /// </summary>
        UpdateImpossibleNewerLibrary,

        CreationError
    }
}
