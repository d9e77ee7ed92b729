/*
 * Device editor that hosts the scope control as its single page. Setting a non-null
 * DeviceEditorFrame builds the page. The first time, it creates the scope control for the frame's
 * device object and wraps it; later times reuse that control in a new page wrapper, and Pages
 * returns only the newest wrapper. Dispose disposes the pages once the editor has opened.
 */
using Seldelio.AP.Common;
using _3S.CoDeSys.DeviceEditor;

namespace Seldelio.AP.Scope.Plugin
{
    public class SeldelioEditor : IDeviceEditor, IAmSeldelio
    {
        #region Constructor

        public SeldelioEditor(HideParameterDelegate paramFilter)
        {
            this.paramFilter = paramFilter;
        }

        #endregion

        #region Seldelio UI Control

        /// <summary>
        /// Set once the scope control exists, so later frame assignments reuse it instead of
        /// building another.
        /// </summary>
        public bool EditorOpen;
        private IDeviceEditorFrame _parentFrame = null;
        private int connectorId;
        /// <summary>
        /// Null until a frame is set, so Pages returns null before then.
        /// </summary>
        private IEditorPage[] pages = null;
        private
        HideParameterDelegate paramFilter = null;
        private
            ScopeUC seldelioScopeUC;
        private IEditorPage formWrapper;
        private WpfUCWrapper seldelioEditorUCWrapper;

        #endregion

        #region IDeviceEditor Interface

        public IDeviceEditorFrame DeviceEditorFrame
        {
            get
            {
                return _parentFrame;
            }
            set
            {
                // A null frame is ignored and leaves the existing pages in place.
                if (value != null)
                {
                    _parentFrame = value;
                    SetupEditor();
                }
            }

        }
        public int ConnectorId
        {
            get
            {
                return connectorId;
            }

            set
            {
                connectorId = value;
            }
        }
        public bool HideGenericEditor
        {
            get
            {
                // The generic device editor is never hidden alongside this page.
                return false;
            }

        }
        public IEditorPage[] Pages
        {
            get
            {
                return pages;
            }

        }

        private void SetupEditor()
        {
            if (!this.EditorOpen)
            {
                this.seldelioScopeUC = new ScopeUC(DeviceEditorFrame.GetDeviceObject(false));
                this.seldelioEditorUCWrapper = new WpfUCWrapper(this.seldelioScopeUC, null, "Chart", "SeldelioScopeUC");
                this.formWrapper = new WpfFormWrapper(this.seldelioEditorUCWrapper);
                this.EditorOpen = true;
            }
            else
            {
                this.formWrapper = new WpfFormWrapper(this.seldelioEditorUCWrapper);
            }
            this.pages = new IEditorPage[] { formWrapper };
        }

        public void Reload()
        {

        }
        public void Save(bool bCommit)
        {
        }

        protected virtual void Dispose(bool ManagedAndNative)
        {
            if (ManagedAndNative && this.EditorOpen)
            {
                // Each entry is cast to WpfFormWrapper, which holds because SetupEditor only
                // stores that type.
                foreach (WpfFormWrapper page in pages)
                {
                    page.Dispose();
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

        public
            HideParameterDelegate GetParameterFilter()
        {
            return paramFilter;
        }
    }
}
