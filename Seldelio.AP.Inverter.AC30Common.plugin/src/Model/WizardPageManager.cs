using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Manages a WizardPages and their underlying CustomPageViewModels
    /// </summary>
    public partial class WizardPageManager : IWizardPageManager, IDisposable
    {
        IParameterSetProvider parameterSetProvider;
        private WizardItems wizardItems = new WizardItems();
        List<IWizardPage> wizardPages = new List<IWizardPage>();

        #region CONSTRUCTORS

        /// <summary>
        /// Constructor
        /// </summary>
        public WizardPageManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
            this.GetWizardItemsFromXml();
        }

        #endregion

        #region METHODS

        private void AddWizardPages(XElement xmlFragment)
        {
            // Only a root named "wizarditems", in any letter case, is read; any other fragment
            // leaves the pages unchanged.
            if (xmlFragment.Name.LocalName.ToLowerInvariant() == "wizarditems")
            {
                try
                {
                    // Any failure here, including a null result from a deserialise that failed, is
                    // swallowed by the catch below, which leaves the page list empty or partly
                    // built.
                    this.wizardItems = (WizardItems)NetSerialization.Deserialize(typeof(WizardItems), xmlFragment);
                    foreach (WizardItem wi in this.wizardItems)
                    {
                        // Items that are not pages are linked to the data element whose
                        // ParameterId equals their ParameterTag. If there is no match,
                        // DataElementNode stays unset and is still added to its page later.
                        if (!wi.IsWizardPage)
                        {
                            IDataElementNode x = this.parameterSetProvider.GetDataElements()
                                             .Where(p => p.ParameterId == wi.ParameterTag).FirstOrDefault();
                            if (x != null)
                            {
                                wi.DataElementNode = x;
                            }
                        }
                    }
                    SetupWizardPages();
                }
                catch
                { }
            }
        }
        /// <summary>
        /// SetupWizardPages
        /// </summary>
        private void SetupWizardPages()
        {
            // The root "Setup" page collects the items whose ParentId is -1. It is added before
            // its children, so it comes before them in WizardPages.
            List<string> itemList = new List<string>();
            IWizardPage wp = new WizardPage();
            wp.Name = "Setup";
            this.WizardPages.Add(wp);
            GetChildren(-1, itemList, wp);

            //remove an empty page
            if (wp.Parameters.Count == 0)
            {
                this.WizardPages.Remove(wp);
            }
        }

        /// <summary>
        /// Walks the item tree depth-first in Index order. Each page is listed before its subpages
        /// and is dropped when it has no direct parameters. A page that holds only subpages is
        /// therefore removed, while its non-empty subpages remain. An item whose ParentId loops
        /// back to itself recurses without end.
        /// </summary>
        private void GetChildren(int parentWizardItemId, List<string> itemsList, IWizardPage parentWizardPage)
        {
            foreach (WizardItem wi in this.wizardItems.Where(wi => wi.ParentId == parentWizardItemId).OrderBy(wi => wi.Index))
            {
                if (wi.IsWizardPage)
                {
                    IWizardPage wp = new WizardPage();
                    wp.Name = wi.Name;
                    this.WizardPages.Add(wp);
                    this.GetChildren(wi.Id, itemsList, wp);

                    //remove an empty page
                    if (wp.Parameters.Count == 0)
                    {
                        this.WizardPages.Remove(wp);
                    }
                }
                else
                {
                    parentWizardPage.Parameters.Add(wi.DataElementNode);
                }
            }
        }
        #endregion
        #region PROPERTIES

        /// <summary>
        /// Gets WizardPages
        /// </summary>
        public List<IWizardPage> WizardPages
        {
            get { return this.wizardPages; }
        }

        #endregion

        #region | IDisposable Members |

        public void Dispose()
        {
            Dispose(true);
        }

        // Implementation of dispose pattern.
        private void Dispose(Boolean disposing)
        {
            // Clears the parameter lists of every page but keeps the pages themselves in
            // WizardPages.
            foreach (IWizardPage w in this.wizardPages)
            {
                w.Parameters.Clear();
            }
            this.parameterSetProvider = null;
        }

        #endregion
    }
}
