using System;
using System.Collections.Generic;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;

namespace Seldelio.AP.AC30Motor.plugin
{
    /// <summary>
    /// Creates the motor editor for the motor device types listed in the settings.
    /// </summary>
    [TypeGuid("{6C2E4B1F-3A57-4D8E-9F20-5B7A1C3D9E64}")]
    public class SeldelioMotorEditorFactory : IDeviceEditorFactory, IAmSeldelio
    {
        /// <summary>
        /// One editor per device object GUID, so reopening a device reuses its editor and motor
        /// control.
        /// </summary>
        private readonly Dictionary<Guid, SeldelioMotorEditor> seldelioMotorEditorDictionary = new Dictionary<Guid, SeldelioMotorEditor>();

        public SeldelioMotorEditorFactory()
        {
            if (SystemInstances.Engine.Frame != null)
            {
                SystemInstances.Engine.Frame.ViewClosing += new EventHandler<ViewCancelEventArgs>(DeviceEditor_ViewClosing);
            }
        }

        /// <summary>
        /// Drops the cached editor for a device when its device editor frame closes.
        /// </summary>
        private void DeviceEditor_ViewClosing(object sender, ViewCancelEventArgs e)
        {
            IDeviceEditorFrame frame = e.View as IDeviceEditorFrame;
            if (frame != null)
            {
                seldelioMotorEditorDictionary.Remove(frame.GetDeviceObject(false).MetaObject.ObjectGuid);
            }
        }

        /// <summary>
        /// Returns 1000 for the motor device types of the settings and -1 for all others.
        /// </summary>
        public int GetMatch(IDeviceObject deviceObject)
        {
            foreach (string deviceType in Properties.Settings.Default.MotorDeviceTypeIdentification)
            {
                if (deviceType == deviceObject.DeviceIdentification.Type.ToString())
                {
                    return 1000;
                }
            }
            return -1;
        }

        public IDeviceEditor Create(IDeviceObject deviceObject, HideParameterDelegate paramFilter)
        {
            Guid deviceGuid = deviceObject.MetaObject.ObjectGuid;
            RemoveSeldelioEditorIfNewEditorTabOpening(deviceObject);
            if (!seldelioMotorEditorDictionary.ContainsKey(deviceGuid))
            {
                seldelioMotorEditorDictionary.Add(deviceGuid, new SeldelioMotorEditor(paramFilter));
            }
            return seldelioMotorEditorDictionary[deviceGuid];
        }

        /// <summary>
        /// With no editor views open for the device, its cached editor is disposed, so the next
        /// Create builds a fresh one.
        /// </summary>
        private void RemoveSeldelioEditorIfNewEditorTabOpening(IDeviceObject deviceObject)
        {
            var metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ObjectGuid);
            SeldelioMotorEditor editor;
            if (SystemInstances.Engine.Frame.GetEditorViews(metaObjectStub).Length == 0 &&
                seldelioMotorEditorDictionary.TryGetValue(deviceObject.MetaObject.ObjectGuid, out editor))
            {
                seldelioMotorEditorDictionary.Remove(deviceObject.MetaObject.ObjectGuid);
                editor.Dispose();
            }
        }
    }
}
