/*
 * Presents the global variable lists of the application object behind a tree browser, and lets the
 * user create and delete lists and variables. Each command changes the project through
 * CodesysObjectHelper or the browser, then calls GetGvlNames. GetGvlNames rebuilds gvlSignatures
 * from the project and restores a selection by GVL guid and variable name. SelectedSignature
 * drives RetainedVariables, a view of that list's variables grouped by Flags, and SelectedVariable
 * drives InitialValue. The constructor loads the lists at once, so the first list and its first
 * variable are selected before any binding reads them.
 */
using Seldelio.AP.Common.PouTreeBrowser;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser;
using Seldelio.AP.Inverter.AC30Common.plugin.View;
using Seldelio.Common.Command;
using Seldelio.Common.Localisation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    public class GlobalVariableListVM : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// GetGvlNames rebuilds this collection in place and never replaces it, so bindings to
        /// GvlSignatures keep the same collection.
        /// </summary>
        ObservableCollection<IPouTreeItem> gvlSignatures = new ObservableCollection<IPouTreeItem>();
        GVLWrapper selectedSignature;
        VariableWrapper selectedVariable;
        string newGvlName = "VariableUnitGVL";
        /// <summary>
        /// Holds the object guid and project handle that the create, delete and list calls pass on;
        /// it is captured once in the constructor.
        /// </summary>
        _3S.CoDeSys.Core.Objects.IMetaObject applicationMetaObject;
        IPouTreeBrowser pouTreeBrowser;
        string initialValue;

        #endregion


        #region Properties

        /// <summary>
        /// Returns null when no list is selected or the list has no variables. Otherwise it returns
        /// a view over the variables sorted by Flags, highest first, and grouped by that property.
        /// Each read wraps a new sorted sequence, so the view shows Items as they are at that
        /// moment and does not follow later changes.
        /// </summary>
        public System.Windows.Data.CollectionView RetainedVariables
        {
            get
            {
                CollectionView collectionView = null;

                if (SelectedSignature != null && SelectedSignature.Items.Count > 0)
                {
                    collectionView = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(SelectedSignature.Items.OrderByDescending(v => ((VariableWrapper)v).Flags));
                    // Clearing first leaves the view with exactly one grouping, by Flags.
                    collectionView.GroupDescriptions.Clear();
                    collectionView.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Flags"));
                }

                return collectionView;
            }
        }

        public ObservableCollection<IPouTreeItem> GvlSignatures
        {
            get { return gvlSignatures; }
        }

        public string InitialValue
        {
            get { return initialValue; }
            set
            {
                initialValue = value;
                OnPropertyChanged("InitialValue");
            }
        }

        public string NewGvlName
        {
            get { return newGvlName; }
            set
            {
                newGvlName = value;
                OnPropertyChanged("NewGvlName");
            }
        }

        public VariableWrapper SelectedVariable
        {
            get { return selectedVariable; }
            set
            {
                selectedVariable = value;

                // A cleared selection also sets InitialValue to null.
                InitialValue = SelectedVariable?.InitialValueString;

                OnPropertyChanged("SelectedVariable");
            }
        }

        public GVLWrapper SelectedSignature
        {
            get { return selectedSignature; }
            set
            {
                selectedSignature = value;
                OnPropertyChanged("SelectedSignature");
                // RetainedVariables is computed, so its change must be raised here for bound views
                // to rebuild the grouped list.
                OnPropertyChanged("RetainedVariables");
            }
        }

        #endregion


        #region Constructors

        public GlobalVariableListVM(IPouTreeBrowser pouTreeBrowser)
        {
            this.pouTreeBrowser = pouTreeBrowser;
            this.applicationMetaObject = pouTreeBrowser.ApplicationObject.MetaObject;
            GetGvlNames();
        }

        #endregion
        #region Commands

        // CreateGVLCommand
        RelayCommand createGVLCommand;
        public ICommand CreateGVLCommand
        {
            get
            {
                if (createGVLCommand == null)
                {
                    createGVLCommand = new RelayCommand(() => CreateGVL(), () => CanCreateGVL);
                }
                return createGVLCommand;
            }
        }

        bool CanCreateGVL
        {
            // Creation is always allowed, because the name is chosen in the dialog.
            get { return true; }
        }

        public void CreateGVL()
        {
            // Any exception from naming, the dialog, creation or the refresh is caught and
            // ignored, so this command never throws to the UI.
            try
            {
                // The dialog starts with a name the helper derives from the application and the
                // base NewGVL; the user may change it.
                string defaultName = CodesysObjectHelper.GetUniqueName(applicationMetaObject, "NewGVL");
                TextBoxDialogCW textBoxDialog = new TextBoxDialogCW("New Global Variable List (GVL)", defaultName);

                // ShowDialog returns a nullable bool; cancel gives false or null, and both skip
                // creation.
                if (textBoxDialog.ShowDialog().GetValueOrDefault())
                {
                    Guid newGvlGuid = CodesysObjectHelper.CreateGVL(textBoxDialog.ResponseText, applicationMetaObject.ObjectGuid, applicationMetaObject.ProjectHandle);
                    // Selects the new GVL by guid. SelectedVariable is cleared.
                    GetGvlNames(newGvlGuid);
                }
            }
            catch
            {
            }
        }

        // DeleteGVLCommand
        RelayCommand deleteGVLCommand;
        public ICommand DeleteGVLCommand
        {
            get
            {
                if (deleteGVLCommand == null)
                {
                    deleteGVLCommand = new RelayCommand(() => DeleteGVL(), () => CanDeleteGVL);
                }
                return deleteGVLCommand;
            }
        }

        bool CanDeleteGVL
        {
            get
            {
                // DeleteGVL reads SelectedSignature without checking it, so this guard is what
                // keeps it from running with no list selected.
                return SelectedSignature != null;
            }
        }

        void DeleteGVL()
        {
            ConfirmDialogCW confirmDialog = new ConfirmDialogCW(SelectedSignature.InstanceName, Strings.DeleteAreYouSure);
            confirmDialog.ShowDialog();
            // The deletion and refresh run only when the user confirms; afterwards the first
            // remaining list is selected.
            if (confirmDialog.DialogResult.Value)
            {
                // Delete the global variables list
                CodesysObjectHelper.DeleteGVL(SelectedSignature.InstanceName, applicationMetaObject.ObjectGuid, applicationMetaObject.ProjectHandle);

                // Refresh the GVL List
                GetGvlNames();
            }
        }

        // CreateVariableCommand
        RelayCommand createVariableCommand;
        public ICommand CreateVariableCommand
        {
            get
            {
                if (createVariableCommand == null)
                {
                    createVariableCommand = new RelayCommand(() => CreateVariable(), () => CanCreateVariable);
                }
                return createVariableCommand;
            }
        }

        bool CanCreateVariable
        {
            get
            {
                return SelectedSignature != null;
            }
        }

        void CreateVariable()
        {
            if (SelectedSignature != null)
            {
                // AddVariable returns the new variable's name, which is used to select it again
                // after the list is rebuilt.
                string newVarName = pouTreeBrowser.AddVariable(SelectedSignature);
                GetGvlNames(SelectedSignature.GvlGuid, newVarName);
            }
        }

        // DeleteVariableCommand
        RelayCommand deleteVariableCommand;
        public ICommand DeleteVariableCommand
        {
            get
            {
                if (deleteVariableCommand == null)
                {
                    deleteVariableCommand = new RelayCommand(() => DeleteVariable(), () => CanDeleteVariable);
                }
                return deleteVariableCommand;
            }
        }

        bool CanDeleteVariable
        {
            get
            {
                return SelectedVariable != null;
            }
        }

        void DeleteVariable()
        {
            if (SelectedSignature != null && SelectedVariable != null)
            {
                // The guid is copied before the deletion and refresh so that the same list is
                // selected again, with no variable selected.
                Guid gvlGuid = SelectedSignature.GvlGuid;
                CodesysObjectHelper.DeleteVariable(SelectedVariable.InstanceName, SelectedSignature.GvlGuid);

                GetGvlNames(gvlGuid);
            }
        }
        #endregion


        #region Helpers

        private void GetGvlNames()
        {
            GetGvlNames(Guid.Empty);
        }

        private void GetGvlNames(Guid newGvlGuid, string variableName = null)
        {
            gvlSignatures.Clear();

            // Get list of GVL signatures
            var gvlSigs = CodesysObjectHelper.GetGlobalVarSignatures(applicationMetaObject.ObjectGuid, true);
            // Sort the name alphabetically
            foreach (var sig in gvlSigs.OrderBy(p => p.InstanceName))
            {
                // Lists are added sorted by InstanceName, so index 0 is the alphabetically first
                // list.
                gvlSignatures.Add(sig);
            }

            // If Guid.Empty has been passed, select the first entries, otherwise look up the GVL
            if (newGvlGuid == Guid.Empty)
            {
                // With no GVLs left, the previous selections are cleared.
                if (gvlSignatures.Count > 0)
                {
                    // The signature is assigned before the variable because the variable is taken
                    // from the new signature's Items.
                    SelectedSignature = gvlSignatures[0] as GVLWrapper;
                    SelectedVariable = SelectedSignature.Items.Count() > 0 ? SelectedSignature.Items[0] as VariableWrapper : null;
                }
                else
                {
                    SelectedSignature = null;
                    SelectedVariable = null;
                }
            }
            else
            {
                // If no list has that guid, SelectedSignature becomes null.
                SelectedSignature = gvlSignatures.Where(s => ((GVLWrapper)s).GvlGuid == newGvlGuid).FirstOrDefault() as GVLWrapper;

                if (variableName != null)
                {
                    // A name with no match leaves SelectedVariable null.
                    SelectedVariable = SelectedSignature.Items.Count() > 0 ? SelectedSignature.Items.Where(v => v.InstanceName == variableName).FirstOrDefault() as VariableWrapper : null;
                }
                else
                {
                    SelectedVariable = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Nothing is released; the browser passed to the constructor is not disposed here.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
