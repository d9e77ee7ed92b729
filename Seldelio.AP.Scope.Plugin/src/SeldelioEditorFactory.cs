/*
 * Chooses and caches scope editors for device objects. GetMatch claims a device with priority 1000
 * when its type is listed in the DeviceTypeIdentification setting, and declines with -1 otherwise.
 * Create keeps one SeldelioEditor per object GUID, first discarding the cached one when no editor
 * view is open for that object. A freshly opened tab therefore gets a new editor, while an open
 * one shares the existing editor, and closing a device editor view also removes its entry.
 */
using Seldelio.AP.Common;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeviceObject;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Seldelio.AP.Scope.Plugin
{
    [TypeGuid("{59CB4197-5C9B-4BBA-A895-609D3C30EE1A}")]
    public class SeldelioEditorFactory : IDeviceEditorFactory, IAmSeldelio
    {
        /// <summary>
        /// Keyed by the device object's GUID; entries are removed on view close or when Create
        /// finds no open editor view.
        /// </summary>
        Dictionary<System.Guid, SeldelioEditor> seldelioScopeEditorDictionary;

        /// <summary>
        /// Creates the editor cache and drops an editor from it when its device editor frame closes.
        /// </summary>
        public SeldelioEditorFactory()
        {
            this.seldelioScopeEditorDictionary = new Dictionary<System.Guid, SeldelioEditor>();
            SystemInstances.Engine.Frame.ViewClosing += new System.EventHandler<ViewCancelEventArgs>(this.DeviceEditor_ViewClosing);
        }

        void DeviceEditor_ViewClosing(object sender, ViewCancelEventArgs e)
        {
            if (e.View is IDeviceEditorFrame)
            {
                IDeviceEditorFrame frame = e.View as IDeviceEditorFrame;
                // Only device editor frames whose object has a cached editor are handled; other
                // views are left alone.
                if (frame != null && seldelioScopeEditorDictionary.ContainsKey(frame.GetDeviceObject(false).MetaObject.ObjectGuid))
                {
                    seldelioScopeEditorDictionary.Remove(frame.GetDeviceObject(false).MetaObject.ObjectGuid);
                }
            }
        }
        public int GetMatch(IDeviceObject deviceObject)
        {
            if (this.CheckForDeviceTypeMatch(deviceObject))
                return 1000;

            return -1;
        }

        public IDeviceEditor Create(IDeviceObject deviceObject, HideParameterDelegate paramFilter)
        {
            // Dropping a stale entry first means a reopened device does not get an editor built
            // for an earlier frame.
            this.RemoveSeldelioEditorIfNewEditorTabOpening(deviceObject);
            if (!seldelioScopeEditorDictionary.ContainsKey(deviceObject.MetaObject.ObjectGuid))
            {
                SeldelioEditor editor = new SeldelioEditor(paramFilter);
                seldelioScopeEditorDictionary.Add(deviceObject.MetaObject.ObjectGuid, editor);
            }
            // When an editor is already cached, the paramFilter passed to this call is not applied
            // and the cached editor keeps its own.
            return seldelioScopeEditorDictionary[deviceObject.MetaObject.ObjectGuid];

        }

        private void RemoveSeldelioEditorIfNewEditorTabOpening(IDeviceObject deviceObject)
        {
            var deviceObjectMetaObject = deviceObject.MetaObject;
            var deviceObjectMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceObjectMetaObject.ProjectHandle, deviceObjectMetaObject.ObjectGuid);
            if (SystemInstances.Engine.Frame.GetEditorViews(deviceObjectMetaObjectStub).ToList().Count == 0)
            {
                if (seldelioScopeEditorDictionary.ContainsKey(deviceObject.MetaObject.ObjectGuid))
                {
                    seldelioScopeEditorDictionary.Remove(deviceObject.MetaObject.ObjectGuid);
                }

            }

        }

        private bool CheckForDeviceTypeMatch(IDeviceObject deviceObject)
        {
            bool isMatch = false;
            string[] typeArray = Properties.Settings.Default.DeviceTypeIdentification;
            foreach (string deviceType in typeArray)
            {
                // Types are compared as strings with exact, case-sensitive matching.
                if (deviceType == deviceObject.DeviceIdentification.Type.ToString())
                {
                    isMatch = true;
                    break;
                }
            }
            return isMatch;
        }
    }
}
