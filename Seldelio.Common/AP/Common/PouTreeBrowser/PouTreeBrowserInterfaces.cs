using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.LanguageModel;

namespace Seldelio.AP.Common.PouTreeBrowser
{
    /// <summary>
    /// Browses and edits the global variable lists of one application.
    /// </summary>
    public interface IPouTreeBrowser
    {
        IApplicationObject ApplicationObject { get; }

        /// <summary>Asks the user for a new variable of the GVL and returns its name.</summary>
        string AddVariable(IPouTreeItem parentGvl);

        void AddVariableToGVL(IPouTreeItem parentGvl, string newVariableName, string variableType, bool isRetain, bool isConstant, string initialvalue, string comment);

        bool EditGVL(TypeClass variableType, ref string variableFullName);
    }

    /// <summary>
    /// Creates POU tree browsers for an application.
    /// </summary>
    public interface IPouTreeBrowserFactory
    {
        IPouTreeBrowser CreatePouTreeBrowser(IApplicationObject applicationObject);
    }
}
