using System;
using System.Collections.Generic;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Hides the parameters whose view level is above the selected operator level; a parameter
    /// without a view level (NONE) is always shown.
    /// </summary>
    public class ViewLevelManager : IViewLevelManager, IVisibilityModifier1
    {
        private readonly Dictionary<long, IHasViewLevel> objectDictionary = new Dictionary<long, IHasViewLevel>();
        private ViewLevel selectedOperatorLevel = ViewLevel.ADVANCED;

        public event EventHandler<VisibilityChangedEventArgs> VisibleChanged;

        public ViewLevel SelectedOperatorLevel
        {
            get
            {
                return this.selectedOperatorLevel;
            }
            set
            {
                this.selectedOperatorLevel = value;
                VisibleChanged?.Invoke(this, new VisibilityChangedEventArgs());
            }
        }

        public void Initialise(IEnumerable<object> objectsToManage)
        {
            if (objectsToManage != null)
            {
                foreach (var item in objectsToManage)
                {
                    AddObjectToManage(item as IHasIsVisibleProperty);
                }
            }
        }

        public void AddObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            if (objectToManage is IHasViewLevel hasViewLevel)
            {
                this.objectDictionary[objectToManage.Identifier] = hasViewLevel;
            }
        }

        public void RemoveObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            if (objectToManage != null)
            {
                this.objectDictionary.Remove(objectToManage.Identifier);
            }
        }

        /// <summary>
        /// Nothing to store: the verdict is read from the object's view level each time it is asked for.
        /// </summary>
        public void SetIsVisible(IHasIsVisibleProperty objectWithIsVisibleProperty)
        {
        }

        public bool GetIsVisibleForIdentifier(long identifier)
        {
            IHasViewLevel item;
            if (this.objectDictionary.TryGetValue(identifier, out item))
            {
                return item.ViewLevel == ViewLevel.NONE || item.ViewLevel <= this.selectedOperatorLevel;
            }
            return true;
        }
    }
}
