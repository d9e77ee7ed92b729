using System;
using System.Collections.Generic;
using System.Linq;
using Seldelio.AP.Common;


namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
        /// <summary> Manages the Visibility status for a one set of objects.
        /// This class maintains a list of IVisibleModifiers, each IVisibleModifier
        /// represents a particular rule for setting the IHasIsVisibleProperty objects' IsVisible.
        /// This manager will poll all IVisibilityModifiers when a change occurs to set the final
        /// IsVisible state for a particular IVisibilityObject. So a single object could have multiple
        /// VisibilityModifiers required to determine its final visibility state.
        /// </summary>
    public class VisibilityManager : IVisibilityManager1
    {
        /// <summary> List of all active IVisibilityModifiers</summary>
        List<IVisibilityModifier> visibilityModifiers = new List<IVisibilityModifier>();
        /// <summary> A dictionary for all the visibility managed objects. This allows the manager
        /// to directly access each item for changes. Without this the manager would poll all objects.
        /// with this member it directly accesses, then polls all visibilityModifiers members for the calculated visibility
        /// </summary>
        Dictionary<long, IHasIsVisibleProperty> objectDictionary = new Dictionary<long, IHasIsVisibleProperty>();
        #region IVisibilityManager1 Members
        #region IVisibilityManager Members
        /// <summary>
        /// Adds a IVisibilityModifier to the manager
        /// </summary>
        /// <param name="visibilityModifier">IVisibilityModifier to track</param>
        public void AddVisibilityModifier(IVisibilityModifier visibilityModifier)
        {
            // A null modifier is ignored rather than added, so visibilityModifiers never holds null entries
            // that the loops below would trip over.
            if (visibilityModifier != null)
            {
                // The handler is attached before the modifier joins the list; Dispose detaches it
                // again, so every added modifier must stay in visibilityModifiers until then.
                visibilityModifier.VisibleChanged += new EventHandler<VisibilityChangedEventArgs>(visibilityModifier_VisibleChanged);
                visibilityModifiers.Add(visibilityModifier);
            }
        }
        // recieve the Visibility changed events from the IVisibilityModifiers
        void visibilityModifier_VisibleChanged(object sender, VisibilityChangedEventArgs e)
        {
            // The sender is expected to be a modifier registered through AddVisibilityModifier,
            // since only those get this handler attached.
            IVisibilityModifier modifier = sender as IVisibilityModifier;
            // if we have a "ALL" change, re-calculate everything
            if (!e.Identifier.HasValue)
            {
                // A change with no identifier means every object may be affected, so this modifier
                // is refreshed for all managed objects before the full recalculation.
                foreach (IHasIsVisibleProperty item in objectDictionary.Values)
                {
                    modifier.SetIsVisible(item);
                }
                // The final state needs every modifier's answer, not just the sender's, so all
                // objects are recalculated across the whole list.
                CalculateIsVisible();
            }
            else
            {
                // if we have a dictionary entry, thats the the time to do the calculation
                if (objectDictionary.ContainsKey(e.Identifier.Value))
                {
                    // Identifiers that are not managed here are ignored; only a known object is
                    // refreshed and recalculated.
                    modifier.SetIsVisible(objectDictionary[e.Identifier.Value]);
                    CalculateIsVisible(objectDictionary[e.Identifier.Value]);
                }
            }
        }
        /// <summary>
        /// Adds object to manage visibility.
        /// </summary>
        /// <param name="objectToManage">IVisibilityObject to manage the IsVisible for</param>
        public void AddObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            // Null objects are ignored, and an object whose Identifier is already present is not
            // added a second time, so the first registration wins.
            if (objectToManage != null)
            {
                // Did we already get this guy?
                if (!objectDictionary.ContainsKey(objectToManage.Identifier))
                {
                    // Add him to the dictionary and send him down each visibilitymodifier
                    objectDictionary.Add(objectToManage.Identifier, objectToManage);
                    // Each modifier is cast to IVisibilityModifier1 here, so every modifier in the
                    // list must implement it or this loop throws InvalidCastException.
                    foreach (IVisibilityModifier1 modifier in visibilityModifiers)
                    {
                        modifier.AddObjectToManage(objectToManage);
                    }
                    // The object is evaluated straight away so it shows the combined state from
                    // the moment it is added.
                    CalculateIsVisible(objectToManage);
                }
            }
        }

        /// <summary>
        /// Removes the object from IVisibility management
        /// </summary>
        /// <param name="objectToManage">IVisibilityObject to remove</param>
        public void RemoveObjectToManage(IHasIsVisibleProperty objectToManage)
        {
            // Removing an unknown identifier is a no-op for the dictionary, but every modifier is
            // still asked to drop the object.
            if (objectToManage != null)
            {
                // remove him from our dictionary and each modifier
                objectDictionary.Remove(objectToManage.Identifier);
                // Same cast to IVisibilityModifier1 as in AddObjectToManage.
                foreach (IVisibilityModifier1 modifier in visibilityModifiers)
                {
                    modifier.RemoveObjectToManage(objectToManage);
                }
            }
        }

        /// <summary>
        /// Initialises this manager.
        /// Removes all managed objects, recieves, and manages a list of objects.
        /// </summary>
        /// <param name="objectsToManage">   IEnumerable of objects. We will check each object that
        /// is of type IHasIsVisibleProperty for manageability for IsVisiility and add it to management.
        /// </param>
        public void Initialise(IEnumerable<object> objectsToManage)
        {

            // Despite the summary, existing entries are not cleared; objects are only added, and
            // duplicates by Identifier are skipped.
            if (objectsToManage != null)
            {
                // check each object and add it if needed
                foreach (var item in objectsToManage)
                {
                    // Items that do not implement IHasIsVisibleProperty are skipped here but still
                    // passed in full to each modifier below.
                    IHasIsVisibleProperty visibleItem = item as IHasIsVisibleProperty;
                    if (visibleItem != null)
                    {
                        if (!objectDictionary.ContainsKey(visibleItem.Identifier))
                        {
                            objectDictionary.Add(visibleItem.Identifier, visibleItem);
                        }
                    }
                }
                // recieve our managed objects on each modifier
                foreach (IVisibilityModifier modifier in visibilityModifiers)
                {
                    // Modifiers get the original, unfiltered sequence, so it may be enumerated
                    // once per modifier plus once above.
                    modifier.Initialise(objectsToManage);
                }
                CalculateIsVisible();
            }

        }

        /// <summary>
        /// Calculates the visibility of all modified IVisibilityObjects
        /// </summary>
        private void CalculateIsVisible()
        {
            // if we match our cached version its done for us already, no need to proceed
            foreach (IHasIsVisibleProperty item in objectDictionary.Values)
            {
                // The rule is a logical AND: an object is visible only if every modifier allows
                // it, and with no modifiers it is visible. For example, answers true, false, true
                // give false.
                bool isVisible = true;
                foreach (IVisibilityModifier modifier in visibilityModifiers)
                {
                    isVisible &= modifier.GetIsVisibleForIdentifier(item.Identifier);
                }
                // IsVisible is only written when the value changes, which avoids extra change
                // notifications from the setter.
                if (isVisible != item.IsVisible)
                { item.IsVisible = isVisible; }
            }
        }

        /// <summary>
        /// Calculates the visibility of given IVisibilityObject.
        /// </summary>
        /// <param name="obj">IVisibilityObject</param>
        private void CalculateIsVisible(IHasIsVisibleProperty obj)
        {
            // if we match our cached version its done for us already, no need to proceed
            bool isVisible = true;
            foreach (IVisibilityModifier modifier in visibilityModifiers)
            {
                // Same AND rule as the full recalculation, applied to one object.
                isVisible &= modifier.GetIsVisibleForIdentifier(obj.Identifier);
            }
            if (isVisible != obj.IsVisible)
            { obj.IsVisible = isVisible; }
        }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// Releases ALL resources used by this IVisibilityManager.
        /// This will remove all Events being listened to, to allow
        /// if this manger stays in memory for any reason that the IVisibilityModifiers won't
        /// freak out when updating the IsVisible property
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer, so disposing is always true.
            Dispose(true);
        }

        /// <summary>
        /// Releases the resources used by the IVisibilityManager.
        /// This will remove all Events being listened to, to allow
        /// if this manger stays in memory for any reason that the IVisibilityModifiers won't
        /// freak out when updating the IsVisible property
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Remove the event from each modifier, and dispose of them if they can be
            foreach (IVisibilityModifier modifier in visibilityModifiers)
            {
                // A new delegate for the same instance method compares equal, so this removes the
                // handler added in AddVisibilityModifier.
                modifier.VisibleChanged -= new EventHandler<VisibilityChangedEventArgs>(visibilityModifier_VisibleChanged);
                if (modifier is IDisposable)
                {
                    ((IDisposable)modifier).Dispose();
                }
            }
            // remove them from list
            for (int i = visibilityModifiers.Count - 1; i >= 0; i--)
            {
                visibilityModifiers.RemoveAt(i);
            }
            // After Dispose the list is null, so any later call that uses visibilityModifiers throws
            // NullReferenceException.
            visibilityModifiers = null;
        }
        #endregion
        #endregion
    }
}
