// Stand-in for Caliburn.Micro v3 (not served by any registry here): change notification,
// the UI-thread helper and the bindable collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>Raises PropertyChanged on the UI thread.</summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A null name tells bindings that every property changed.</summary>
        public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            Execute.OnUIThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        /// <summary>Takes the name from a property access such as <c>() => Name</c>.</summary>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var body = property.Body;
            if (body is UnaryExpression conversion) body = conversion.Operand;
            if (!(body is MemberExpression member))
                throw new ArgumentException("Expected a property access such as () => Name.", nameof(property));
            NotifyOfPropertyChange(member.Member.Name);
        }
    }

    public static class Execute
    {
        static bool wpfUnavailable;

        /// <summary>
        /// Runs the action on the dispatcher of Application.Current and waits for it; runs it
        /// inline when there is no application (or no WPF at all, e.g. under Mono) or when the
        /// caller is already on that thread.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            Action<Action> marshal = null;
            if (!wpfUnavailable)
            {
                try { marshal = FindDispatcher(); }
                catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is TypeLoadException)
                {
                    wpfUnavailable = true;
                }
            }
            if (marshal == null) action();
            else marshal(action);
        }

        // Kept apart so that the WPF types are only loaded here.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Action<Action> FindDispatcher()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) return null;
            return a => dispatcher.Invoke(a);
        }
    }

    public interface IObservableCollection<T> : IList<T>, INotifyPropertyChanged, INotifyCollectionChanged
    {
    }

    /// <summary>An ObservableCollection whose changes happen on the UI thread.</summary>
    public class BindableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        protected override void InsertItem(int index, T item) => Execute.OnUIThread(() => base.InsertItem(index, item));
        protected override void SetItem(int index, T item) => Execute.OnUIThread(() => base.SetItem(index, item));
        protected override void RemoveItem(int index) => Execute.OnUIThread(() => base.RemoveItem(index));
        protected override void MoveItem(int oldIndex, int newIndex) => Execute.OnUIThread(() => base.MoveItem(oldIndex, newIndex));
        protected override void ClearItems() => Execute.OnUIThread(() => base.ClearItems());
    }
}
