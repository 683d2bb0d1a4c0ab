// Stand-in for Caliburn.Micro v3 (not served by any registry here): screens and conductors
// (Screen, Conductor<T>, Conductor<T>.Collection.AllActive) with their activation life cycle.
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Caliburn.Micro
{
    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    /// <summary>
    /// Caliburn.Micro's IActivate also declares an Activated event. This stub has none, and
    /// IDeactivate below likewise lacks the AttemptingDeactivation and Deactivated events.
    /// </summary>
    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    /// <summary>
    /// Caliburn.Micro's IScreen also includes IGuardClose, so a screen there can veto closing
    /// through CanClose. Nothing in this stub makes such a check.
    /// </summary>
    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, INotifyPropertyChanged
    {
    }

    /// <summary>Lets a child screen ask the conductor that holds it to close it.</summary>
    internal interface IChildCloser
    {
        void CloseChild(object child);
    }

    public class Screen : PropertyChangedBase, IScreen
    {
        string displayName;
        bool isActive;
        bool closed;
        object hostWindow;       // the Window the WindowManager shows this screen in
        bool hostIsDialog;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        public virtual string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                NotifyOfPropertyChange(nameof(DisplayName));
            }
        }

        public bool IsActive
        {
            get { return isActive; }
            private set
            {
                isActive = value;
                NotifyOfPropertyChange(nameof(IsActive));
            }
        }

        public bool IsInitialized { get; private set; }

        /// <summary>The conductor holding this screen, if any.</summary>
        internal object Parent { get; set; }

        /// <summary>Runs once, before the first activation.</summary>
        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        void IActivate.Activate()
        {
            if (IsActive) return;
            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }
            closed = false;
            IsActive = true;
            OnActivate();
            // Children are activated here after OnActivate, whether or not an override calls base.
            // Caliburn.Micro's conductors instead activate their items inside their own
            // OnActivate.
            ActivateChildren();
        }

        /// <summary>
        /// Deactivates an active screen; closing also reaches a screen that was deactivated
        /// earlier, once. A screen never activated is left alone.
        /// </summary>
        void IDeactivate.Deactivate(bool close)
        {
            // Caliburn.Micro runs a close on an initialized inactive screen each time it is asked.
            // Here the closed flag makes a second close of the same screen do nothing.
            if (!IsActive && (!close || closed || !IsInitialized)) return;
            DeactivateChildren(close);
            if (close) closed = true;
            IsActive = false;
            OnDeactivate(close);
        }

        internal virtual void ActivateChildren()
        {
        }

        internal virtual void DeactivateChildren(bool close)
        {
        }

        /// <summary>
        /// Closes the window this screen is shown in (a dialog gets the result as its
        /// DialogResult when it is not null); a screen held by a conductor and not shown in a
        /// window of its own is closed by that conductor.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            Execute.OnUIThread(() =>
            {
                if (hostWindow != null)
                    WindowManager.CloseHost(hostWindow, hostIsDialog, dialogResult);
                else if (Parent is IChildCloser conductor)
                    conductor.CloseChild(this);
            });
        }

        internal void SetHost(object window, bool isDialog)
        {
            hostWindow = window;
            hostIsDialog = isDialog;
        }

        internal void ClearHost(object window)
        {
            if (ReferenceEquals(hostWindow, window)) hostWindow = null;
        }
    }

    public abstract class ConductorBase<T> : Screen, IChildCloser where T : class
    {
        public abstract void ActivateItem(T item);

        public abstract void DeactivateItem(T item, bool close);

        void IChildCloser.CloseChild(object child)
        {
            if (child is T item) DeactivateItem(item, true);
        }

        internal static void ActivateChild(T item) => (item as IActivate)?.Activate();

        internal static void DeactivateChild(T item, bool close) => (item as IDeactivate)?.Deactivate(close);

        internal void Adopt(T item)
        {
            if (item is Screen screen) screen.Parent = this;
        }

        internal void Release(T item)
        {
            if (item is Screen screen && ReferenceEquals(screen.Parent, this)) screen.Parent = null;
        }
    }

    /// <summary>Holds one active item; activating another closes the previous one.</summary>
    public partial class Conductor<T> : ConductorBase<T> where T : class
    {
        T activeItem;

        public T ActiveItem
        {
            get { return activeItem; }
            set { ActivateItem(value); }
        }

        public override void ActivateItem(T item)
        {
            // The item is compared by reference, where Caliburn.Micro uses Equals. Below, the
            // previous item is also closed without any close strategy asking its CanClose.
            if (item != null && ReferenceEquals(item, activeItem))
            {
                if (IsActive) ActivateChild(item);
                return;
            }

            var previous = activeItem;
            if (previous != null)
            {
                DeactivateChild(previous, true);
                Release(previous);
            }

            activeItem = item;
            if (item != null)
            {
                Adopt(item);
                if (IsActive) ActivateChild(item);
            }
            NotifyOfPropertyChange(nameof(ActiveItem));
        }

        public override void DeactivateItem(T item, bool close)
        {
            if (item == null || !ReferenceEquals(item, activeItem)) return;
            DeactivateChild(item, close);
            // With close false, the item stays ActiveItem here. Caliburn.Micro's Conductor<T> sets
            // ActiveItem to null on any deactivation of the active item.
            if (close)
            {
                Release(item);
                activeItem = null;
                NotifyOfPropertyChange(nameof(ActiveItem));
            }
        }

        internal override void ActivateChildren()
        {
            if (activeItem != null) ActivateChild(activeItem);
        }

        internal override void DeactivateChildren(bool close)
        {
            if (activeItem != null) DeactivateChild(activeItem, close);
        }
    }

    public partial class Conductor<T>
    {
        public static class Collection
        {
            /// <summary>
            /// Holds many items, all active while the conductor is. An item removed from Items is
            /// closed.
            /// </summary>
            public class AllActive : ConductorBase<T>
            {
                readonly BindableCollection<T> items = new BindableCollection<T>();

                public AllActive()
                {
                    items.CollectionChanged += OnItemsChanged;
                }

                public IObservableCollection<T> Items => items;

                public override void ActivateItem(T item)
                {
                    if (item == null) return;
                    if (!items.Contains(item))
                        items.Add(item);             // adopted, and activated when this is active
                    else if (IsActive)
                        ActivateChild(item);
                }

                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null) return;
                    if (close)
                        items.Remove(item);          // closed by OnItemsChanged
                    else
                        DeactivateChild(item, false);
                }

                internal override void ActivateChildren()
                {
                    foreach (var item in items.ToArray()) ActivateChild(item);
                }

                internal override void DeactivateChildren(bool close)
                {
                    foreach (var item in items.ToArray()) DeactivateChild(item, close);
                }

                void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
                {
                    if (e.OldItems != null)
                    {
                        foreach (T old in e.OldItems)
                        {
                            if (old == null || items.Contains(old)) continue;
                            DeactivateChild(old, true);
                            Release(old);
                        }
                    }
                    if (e.NewItems != null)
                    {
                        foreach (T added in e.NewItems)
                        {
                            if (added == null) continue;
                            Adopt(added);
                            if (IsActive) ActivateChild(added);
                        }
                    }
                }
            }
        }
    }
}
