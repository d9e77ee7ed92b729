/*
 * Backs the dialog that reviews the default changes a parent parameter made to its children. The
 * list shown holds only children whose value changed. Commit and Undo each raise their event with
 * the full child list and the user flag, then ask the view to close. Handlers run before
 * RequestClose, so they act while the dialog is still open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Seldelio.AP.Common;
using Seldelio.Common.Command;
using Seldelio.Common.Interfaces;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    /// <summary>
    /// The review of the default values a parent parameter gave its children: the children whose
    /// value changed, and the commands to commit or undo them, after which the dialog closes.
    /// </summary>
    public class ParameterDefaultChangesVM : ViewModelBase, IRequestCloseViewModel
    {
        private readonly IDataElementNode6 parentParameter;
        private readonly List<IDataElementNode6> childDefaultChangeList;

        public ParameterDefaultChangesVM(IParameterDefaultsManager4 parameterDefaultsManager, bool nonDefaultValueSetByUser, IDataElementNode6 parentParameter, List<IDataElementNode6> childDefaultChangeList)
        {
            this.parentParameter = parentParameter;
            this.childDefaultChangeList = childDefaultChangeList;
            NonDefaultValueSetByUser = nonDefaultValueSetByUser;
            // Null entries and children whose ValueChanged is false are left out; each child must
            // implement IHasValueChanged for the cast.
            ParameterDefaultChanges = new ParameterDefaultChangeList(childDefaultChangeList.Where(c => c != null && ((IHasValueChanged)c).ValueChanged));
            CommitCommand = new RelayCommand(Commit);
            UndoCommand = new RelayCommand(Undo);
        }

        public event EventHandler<ChildDefaultValueChangedEventArgs> CommitDefaultChanges;

        public event EventHandler<ChildDefaultValueChangedEventArgs> UndoDefaultChanges;

        public event System.Windows.RoutedEventHandler RequestClose;

        public IDataElementNode6 ParentParameter => parentParameter;

        /// <summary>Whether the user had changed a child away from its default.</summary>
        public bool NonDefaultValueSetByUser { get; }

        public ParameterDefaultChangeList ParameterDefaultChanges { get; }

        public ICommand CommitCommand { get; }

        public ICommand UndoCommand { get; }

        public void Commit()
        {
            // Handlers get the full child list, not just the changed children shown in
            // ParameterDefaultChanges.
            CommitDefaultChanges?.Invoke(this, new ChildDefaultValueChangedEventArgs(NonDefaultValueSetByUser, parentParameter, childDefaultChangeList));
            RequestClose?.Invoke(this, new System.Windows.RoutedEventArgs());
        }

        public void Undo()
        {
            UndoDefaultChanges?.Invoke(this, new ChildDefaultValueChangedEventArgs(NonDefaultValueSetByUser, parentParameter, childDefaultChangeList));
            RequestClose?.Invoke(this, new System.Windows.RoutedEventArgs());
        }
    }

    /// <summary>The child parameters whose value a parent's change set.</summary>
    public class ParameterDefaultChangeList : ObservableCollection<IDataElementNode6>
    {
        public ParameterDefaultChangeList(IEnumerable<IDataElementNode6> changes)
            : base(changes)
        {
        }

        /// <summary>
        /// Worked out from Count on each read.
        /// </summary>
        public bool IsEmpty => Count == 0;
    }
}
