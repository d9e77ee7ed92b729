/*
 * Exposes the manager's saved channel setups to a WPF view as a collection view, a selection and a
 * delete command. The constructor loads the setups from file through the manager before any
 * binding reads the list. The selection lives in the manager, and deleting removes that selection,
 * then drops the cached view so bindings rebuild it.
 */
using Seldelio.AP.Common.Scope;
using Seldelio.Common.Command;
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;

namespace Seldelio.AP.AC30Device.plugin.ViewModel
{
    internal class SavedChannelSetupVM : INotifyPropertyChanged, IDisposable
    {
        private RelayCommand deleteChannelSetupCommand;
        private ISaveScopeDataManager saveScopeDataManager;

        /// <summary>
        /// Cached view over the manager's collection; null means the next get rebuilds it.
        /// </summary>
        private ICollectionView savedChannelSetups;
        public ICollectionView SavedChannelSetups
        {
            get
            {
                if (savedChannelSetups == null)
                {
                    // The view wraps whatever collection the manager holds at the time of this
                    // read.
                    savedChannelSetups = new CollectionViewSource { Source = saveScopeDataManager.SavedChannelSetups }.View;
                }
                return savedChannelSetups;
            }
        }

        public ISaveChannelSetup SelectedSavedChannelSetup
        {
            get { return saveScopeDataManager.SelectedSavedChannelSetup; }
            set
            {
                saveScopeDataManager.SelectedSavedChannelSetup = value;
                OnPropertyChanged(nameof(SelectedSavedChannelSetup));
            }
        }

        public SavedChannelSetupVM(ISaveScopeDataManager saveScopeDataManager)
        {
            this.saveScopeDataManager = saveScopeDataManager;
            this.saveScopeDataManager.ReadChannelSetupFromFile();
        }

        public ICommand DeleteChannelSetupCommand
        {
            get
            {
                if (deleteChannelSetupCommand == null)
                {
                    // CanDeleteChannelSetup returns true, so the command stays enabled even with
                    // nothing selected.
                    deleteChannelSetupCommand = new RelayCommand(() => DeleteChannelSetup(), () => CanDeleteChannelSetup);
                }
                return deleteChannelSetupCommand;
            }
        }

        public void DeleteChannelSetup()
        {
            saveScopeDataManager.DeleteSelectedChannelSetup();
            // Clearing the cache and raising the change makes bindings call the getter again,
            // which builds a fresh view over the manager's current collection.
            savedChannelSetups = null;
            OnPropertyChanged(nameof(SavedChannelSetups));
        }

        public bool CanDeleteChannelSetup
        {
            get
            {
                return true;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); }
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
