/*
 * Builds a device editor page that shows a WPF motor control bound to a view model over the
 * device's parameter set. Assigning a non-null frame to DeviceEditorFrame runs SetupEditor. The
 * first run gets the system instance, creates the parameter set provider, the control, its view
 * model and the wrappers, then sets EditorOpen. Later runs only wrap the existing control wrapper
 * in a new form wrapper. Pages then holds that single form wrapper, which Dispose releases.
 */
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.DeviceEditor;
using Seldelio.AP.AC30Motor.ViewModel;
using Seldelio.AP.Common;
using Seldelio.AP.Scope.Plugin;
using Seldelio.Common.Localisation;

namespace Seldelio.AP.AC30Motor.plugin
{
    public class SeldelioMotorEditor : IDeviceEditor, IAmSeldelio
    {
        /// <summary>
        /// Set to true once the control and view model exist. It decides whether SetupEditor builds
        /// everything or only rewraps, and whether Dispose walks the pages.
        /// </summary>
        public bool EditorOpen = false;
        private int connectorId;
        private IEditorPage[] pages;
        private IDeviceEditorFrame _parentFrame = null;
        private HideParameterDelegate paramFilter;

        private MotorUC seldelioMotorUC = null;
        private IEditorPage formWrapper = null;
        private WpfUCWrapper seldelioEditorUCWrapper = null;

        private IParameterSetProvider parameterSetProvider;
        private ISeldelioSystemInstance seldelioSystemInstance;
        private IAC30Common2 common;

        private MotorViewModel motorVM = null;

        public IDeviceEditorFrame DeviceEditorFrame 
        {
            set 
            {
                // A null frame is ignored, so the previous frame and pages stay as they were.
                if (value != null)
                {
                    // Hold onto the reference to the editor frame
                    _parentFrame = value;

                    // Do setup
                    SetupEditor();
                }
            }
            get 
            {
                return _parentFrame;
            }

        }

        public int ConnectorId
        {
            set { connectorId = value; }
            get { return connectorId; }
        }

        public bool HideGenericEditor
        {
            get { return false; }
        }

        public IEditorPage[] Pages
        {
            get { return pages; }
        }

        public SeldelioMotorEditor(HideParameterDelegate paramFilter)
        {
            this.paramFilter = paramFilter;
        }

        private void SetupEditor()
        {
            if (!EditorOpen)
            {

                this.seldelioSystemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>();
                this.common = (IAC30Common2)seldelioSystemInstance.GetAC30Common();
                // DeviceEditorFrame here reads the _parentFrame just stored by the setter, so the
                // frame must be assigned before this runs.
                this.parameterSetProvider = common.CreateParameterSetProvider(DeviceEditorFrame, DeviceEditorFrame.GetDeviceObject(false));

                seldelioMotorUC = new Seldelio.AP.AC30Motor.plugin.MotorUC();
                motorVM = new MotorViewModel(parameterSetProvider);
                seldelioMotorUC.DataContext = motorVM;
                seldelioEditorUCWrapper = new WpfUCWrapper(seldelioMotorUC, null, Strings.Motor, "SeldelioMotorUC");
                formWrapper = new WpfFormWrapper(seldelioEditorUCWrapper);

                EditorOpen = true;
            }
            else
            {
                // The view model and provider from the first setup stay bound, even if a different
                // frame was assigned since.
                formWrapper = new WpfFormWrapper(seldelioEditorUCWrapper);
            }

            // Pages stays null until a frame has been assigned.
            pages = new IEditorPage[1] { formWrapper };
        }

        public void Reload()
        {
            
        }
        
        public void Save(bool bCommit)
        {
            
        }

        protected virtual void Dispose(bool ManagedAndNative) 
        {
            // Make sure to delete (Dispose) all pages
            if (ManagedAndNative && EditorOpen && pages != null)
            {
                // The cast holds because SetupEditor only ever stores a WpfFormWrapper in pages.
                foreach (WpfFormWrapper page in pages)
                {
                    page.Dispose();
                }
            }
        }
        

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

        #region IDeviceEditor Members

        public HideParameterDelegate GetParameterFilter()
        {
            // Returns the delegate given to the constructor unchanged, null included.
            return paramFilter;
        }

        #endregion
    }
}
