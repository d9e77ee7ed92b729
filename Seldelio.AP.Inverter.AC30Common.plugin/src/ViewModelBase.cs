/*
 * Base class for view models that raises property change notifications and gives subclasses a
 * dispose pattern to override. It can also unhook a collection view from its source collection's
 * change event through reflection.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Seldelio.AP.Common;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Seldelio.AP.Inverter.AC30Common.plugin
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string Name { get; set; }

        protected ViewModelBase()
        {
        }

        //Create the OnPropertyChanged method to raise the event 
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty by default, so subclasses override it to release resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Detach a collection and view 
        /// </summary>
        /// <param name="collectionView">the view to detach from its source collection</param>
        internal void DetachCollectionAndView(ICollectionView collectionView)
        {
            // Any failure, such as a null view or the method not being found, is swallowed, so a
            // detach attempt does not throw.
            try
            {
                var sourceCollection = collectionView.SourceCollection as INotifyCollectionChanged;
                if (sourceCollection == null) return;

                // Finds the view's non-public OnCollectionChanged(object,
                // NotifyCollectionChangedEventArgs) so that a delegate equal to the one the view
                // subscribed with can be built.
                var method = collectionView.GetType().GetMethod("OnCollectionChanged",
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[]
                        { typeof(object), typeof(NotifyCollectionChangedEventArgs) }, null);

                var handler = (NotifyCollectionChangedEventHandler)Delegate.CreateDelegate(
                    typeof(NotifyCollectionChangedEventHandler), collectionView, method);

                // Removal works because delegates with the same target and method compare equal.
                sourceCollection.CollectionChanged -= handler;
            }
            catch
            {
            }
        }
    }   
}
