using _3S.CoDeSys.ApplicationObject;
using Seldelio.AP.Common.PouTreeBrowser;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    public class PouTreeBrowser : IPouTreeBrowser
    {
        public IApplicationObject ApplicationObject { get; private set; }

        public PouTreeBrowser(IApplicationObject applicationObject)
        {
            ApplicationObject = applicationObject;
        }

        /// <summary>
        /// Shows a modal dialog and returns whatever name the view model holds afterwards, which
        /// may be the default "NewVariable" if the user changes nothing.
        /// </summary>
        public string AddVariable(IPouTreeItem parentGvl)
        {
            Inverter.AC30Common.plugin.View.GlobalVariableCW gvlCW = new Inverter.AC30Common.plugin.View.GlobalVariableCW();
            AP.Common.Plugin.DriveCustomization.ViewModels.GlobalVariableVM globalVarVM = new AP.Common.Plugin.DriveCustomization.ViewModels.GlobalVariableVM(parentGvl, this, "NewVariable");
            gvlCW.DataContext = globalVarVM;
            gvlCW.ShowDialog();

            return globalVarVM.NewVariableName;
        }

        public void AddVariableToGVL(IPouTreeItem parentGvl, string newVariableName, string variableType, bool isRetain, bool isConstant, string initialvalue, string comment)
        {
            // parentGvl is passed through "as", so a non-GVLWrapper item reaches the helper as
            // null.
            Model.CodeSys.CodesysObjectHelper.AddVariableToGvl(parentGvl as GVLWrapper, newVariableName, variableType, isRetain, isConstant, initialvalue, comment);
        }

        /// <summary>
        /// Always returns false and never writes variableFullName; any exception from building or
        /// showing the dialog is swallowed.
        /// </summary>
        public bool EditGVL(_3S.CoDeSys.Core.LanguageModel.TypeClass variableType, ref string variableFullName)
        {
            bool retVal = false;

            try
            {
                View.GlobalVariableListCW globalVarCW = new View.GlobalVariableListCW();
                ViewModel.GlobalVariableListVM globalVariableListVM = new ViewModel.GlobalVariableListVM(this);
                globalVarCW.DataContext = globalVariableListVM;
                globalVarCW.ShowDialog();

            }
            catch { };

            return retVal;
        }
    }
}
