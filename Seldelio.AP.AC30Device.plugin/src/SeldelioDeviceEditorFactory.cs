using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Components;



namespace Seldelio.AP.AC30Device.plugin
{
    [TypeGuid("{05589A1C-5681-4F9E-8B74-B023F95CE2F0}")]
    public class SeldelioDeviceEditorFactory : _3S.CoDeSys.DeviceEditor.IDeviceEditorFactory, Seldelio.AP.Common.IAmSeldelio
    {
        #region IDeviceEditorFactory Members
        /// <summary>
        /// Maps each device object GUID to its editor, so each device in the project has at most
        /// one editor.
        /// </summary>
        private Dictionary<Guid, SeldelioDeviceEditor> seldelioDeviceEditorDictionary = null;
        private Seldelio.AP.Common.ISeldelioSystemInstance seldelioSystemInstance;

        /// <summary>
        /// The host creates the factory once; it follows the closing of device editor views and
        /// the saving and closing of projects for the editors it made.
        /// </summary>
        public SeldelioDeviceEditorFactory()
        {
            seldelioDeviceEditorDictionary = new Dictionary<Guid, SeldelioDeviceEditor>();
            seldelioSystemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<Seldelio.AP.Common.ISeldelioSystemInstance>();
            if (_3S.CoDeSys.Core.SystemInstances.Engine.Frame != null)
            {
                _3S.CoDeSys.Core.SystemInstances.Engine.Frame.ViewClosing += new EventHandler<_3S.CoDeSys.Core.Views.ViewCancelEventArgs>(DeviceEditor_ViewClosing);
            }
            _3S.CoDeSys.Core.SystemInstances.ObjectMgr.ProjectSaving += new EventHandler<_3S.CoDeSys.Core.Objects.ProjectSavingEventArgs>(ObjectMgr_ProjectSaving);
            _3S.CoDeSys.Core.SystemInstances.ObjectMgr.ProjectClosing += new EventHandler<_3S.CoDeSys.Core.Objects.ProjectClosingEventArgs>(ObjectMgr_ProjectClosing);
            _3S.CoDeSys.Core.SystemInstances.ObjectMgr.ProjectClosed += new EventHandler<_3S.CoDeSys.Core.Objects.ProjectClosedEventArgs>(ObjectMgr_ProjectClosed);
        }

        public Seldelio.AP.Common.IAC30Common2 Common
        {
            get { return seldelioSystemInstance.GetAC30Common() as Seldelio.AP.Common.IAC30Common2; }
        }

        private void DeviceEditor_ViewClosing(object sender, _3S.CoDeSys.Core.Views.ViewCancelEventArgs e)
        {
            if (e.View is _3S.CoDeSys.DeviceEditor.IDeviceEditorFrame)
            {
                _3S.CoDeSys.DeviceEditor.IDeviceEditorFrame frame = e.View as _3S.CoDeSys.DeviceEditor.IDeviceEditorFrame;
                if (seldelioDeviceEditorDictionary != null)
                {
                    // The device GUID is read from the frame, so the frame must still have its
                    // device object when the view closes.
                    if (seldelioDeviceEditorDictionary.ContainsKey(frame.GetDeviceObject(false).MetaObject.ObjectGuid))
                    {
                        seldelioDeviceEditorDictionary.Remove(frame.GetDeviceObject(false).MetaObject.ObjectGuid);
                    }
                }
            }
        }

        private void ObjectMgr_ProjectSaving(object sender, _3S.CoDeSys.Core.Objects.ProjectSavingEventArgs e)
        {
            // Every open editor saves its parameter set with the project.
            foreach( SeldelioDeviceEditor deviceEditor in seldelioDeviceEditorDictionary.Values)
            {
                deviceEditor.Save(true);
            }
        }
        private void ObjectMgr_ProjectClosed(object sender, _3S.CoDeSys.Core.Objects.ProjectClosedEventArgs e)
        {
        }   

        private void ObjectMgr_ProjectClosing(object sender, _3S.CoDeSys.Core.Objects.ProjectClosingEventArgs e)
        {
            // Only the closing of the primary project flushes and releases the editors. Closing
            // any other project leaves them untouched.
            if (_3S.CoDeSys.Core.SystemInstances.Engine.Projects.PrimaryProject != null &&
                _3S.CoDeSys.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
            {
                //  purpose: to maintain ownership of the save when the WPF control are open
                foreach( SeldelioDeviceEditor deviceEditor in seldelioDeviceEditorDictionary.Values)
                {
                    // Saving must come before CloseProject, which drops each editor's view model.
                    deviceEditor.Save(true);
                }

                // stop monitoring/do a last update
                foreach (SeldelioDeviceEditor deviceEditor in seldelioDeviceEditorDictionary.Values)
                {
                    deviceEditor.CloseProject();
                }

                // done post project save, ensures no more updates to the original ParameterSetProvider
                seldelioDeviceEditorDictionary.Clear();
            }
        }
        #endregion

        #region IDeviceEditorFactory Members

        public _3S.CoDeSys.DeviceEditor.IDeviceEditor Create(_3S.CoDeSys.DeviceObject.IDeviceObject deviceObject, _3S.CoDeSys.DeviceEditor.HideParameterDelegate paramFilter)
        {
            // If the device has no editor views open, its old editor is disposed first, so the
            // lookup below builds a fresh one.
            RemoveSeldelioEditorIfNewEditorTabOpening(deviceObject);
            if (!seldelioDeviceEditorDictionary.ContainsKey(deviceObject.MetaObject.ObjectGuid))
            {
                SeldelioDeviceEditor seldelioDeviceEditor = new SeldelioDeviceEditor(deviceObject, paramFilter, Common);
                seldelioDeviceEditorDictionary.Add(deviceObject.MetaObject.ObjectGuid, seldelioDeviceEditor);
            }
            // If an editor for this device already exists, it is reused rather than recreated.
            return seldelioDeviceEditorDictionary[deviceObject.MetaObject.ObjectGuid];
        }

        private void RemoveSeldelioEditorIfNewEditorTabOpening(_3S.CoDeSys.DeviceObject.IDeviceObject deviceObject)
        {
            _3S.CoDeSys.Core.Objects.IMetaObjectStub deviceObjectMos = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ObjectGuid);
            var editorList = _3S.CoDeSys.Core.SystemInstances.Engine.Frame.GetEditorViews(deviceObjectMos).ToList<_3S.CoDeSys.Core.Views.IEditorView>();
            if (editorList.Count == 0)
            {
                // the main device editor window is closing
                if (seldelioDeviceEditorDictionary.ContainsKey(deviceObject.MetaObject.ObjectGuid))
                {
                    SeldelioDeviceEditor seldelioDeviceEditor = seldelioDeviceEditorDictionary[deviceObject.MetaObject.ObjectGuid];
                    seldelioDeviceEditorDictionary.Remove(deviceObject.MetaObject.ObjectGuid);
                    seldelioDeviceEditor.Dispose();
                }
            }
        }

        public int GetMatch(_3S.CoDeSys.DeviceObject.IDeviceObject deviceObject)
        {
            // is new style device?
            if (CheckForDeviceTypeMatch(deviceObject))
            {
                // Returns 1000 for device types listed in settings, so this factory outranks
                // others for them. -1 means no match.
                return 1000;
            }
            return -1;
        }

        private bool CheckForDeviceTypeMatch(_3S.CoDeSys.DeviceObject.IDeviceObject deviceObject)
        {
            bool found = false;
            
            foreach (String item in Properties.Settings.Default.DeviceDeviceTypeIdentification)
            { 
                // Type is compared by its string form against each entry in settings, with an
                // exact and case-sensitive match.
                if(item == deviceObject.DeviceIdentification.Type.ToString())
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        #endregion
    }
}
