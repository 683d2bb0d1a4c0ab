// Stand-in for Caliburn.Micro v3 (not served by any registry here): view location
// (FooViewModel -> FooView), binding by name conventions, View.Model and the window manager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        // The view last made for a model, reused when it is free again (e.g. tab switched back).
        static readonly ConditionalWeakTable<object, UIElement> views = new ConditionalWeakTable<object, UIElement>();

        /// <summary>
        /// <c>X.Y.FooViewModel</c> -> <c>X.Y.FooView</c> (also <c>.ViewModels.</c> -> <c>.Views.</c>), looked up
        /// in the model's assembly and then in the loaded ones; base types are tried in turn.
        /// Null when there is none.
        /// </summary>
        public static Type LocateTypeForModelType(Type modelType)
        {
            // Only the model type is used. Caliburn.Micro's LocateTypeForModelType is a
            // replaceable delegate that also takes a display location and a context, which this
            // stub has no way to receive.
            for (var type = modelType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var name in ViewNames(type))
                {
                    var viewType = type.Assembly.GetType(name, false)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
                    if (viewType != null && !viewType.IsAbstract && typeof(UIElement).IsAssignableFrom(viewType))
                        return viewType;
                }
            }
            return null;
        }

        static IEnumerable<string> ViewNames(Type modelType)
        {
            var name = modelType.FullName;
            if (name == null) yield break;
            var tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            if (!name.EndsWith("ViewModel", StringComparison.Ordinal)) yield break;
            var viewName = name.Substring(0, name.Length - "Model".Length);
            yield return viewName;
            if (viewName.Contains(".ViewModels."))
                yield return viewName.Replace(".ViewModels.", ".Views.");
        }

        /// <summary>A new instance of the view for the type, or a TextBlock saying there is none.</summary>
        public static UIElement LocateForModelType(Type modelType)
        {
            if (modelType == null) throw new ArgumentNullException(nameof(modelType));
            var viewType = LocateTypeForModelType(modelType);
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + modelType.FullName + "." };
            try
            {
                return (UIElement)Activator.CreateInstance(viewType);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static UIElement LocateForModel(object model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            return LocateForModelType(model.GetType());
        }

        /// <summary>
        /// The bound view to show <paramref name="model"/> in <paramref name="host"/>: the one made
        /// before if no other live element holds it, else a new one.
        /// </summary>
        internal static UIElement GetOrCreateView(object model, ContentControl host)
        {
            if (views.TryGetValue(model, out var cached) && cached is FrameworkElement element)
            {
                if (ReferenceEquals(element.Parent, host)) return element;
                if (element.Parent is ContentControl previousHost && !previousHost.IsLoaded && ReferenceEquals(previousHost.Content, element))
                    previousHost.Content = null;      // left behind by a discarded template
                if (element.Parent == null && VisualTreeHelper.GetParent(element) == null)
                    return element;
            }

            var view = LocateForModel(model);
            if (view is Window)
                return new TextBlock { Text = "The view of " + model.GetType().FullName + " is a Window; it cannot be shown inside another view." };
            ViewModelBinder.Bind(model, view);
            views.Remove(model);
            views.Add(model, view);
            return view;
        }
    }

    /// <summary><c>cal:View.Model="{Binding X}"</c> shows X in a ContentControl through its located view.</summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a ContentControl reacts here. Caliburn.Micro sets the content property of any
            // element that declares one.
            if (!(d is ContentControl host)) return;
            var model = e.NewValue;
            // Caliburn.Micro locates a view for every non-null model, so plain data there shows a
            // "Cannot find view" text rather than itself.
            host.Content = IsViewModel(model)
                ? ViewLocator.GetOrCreateView(model, host)
                : model;                          // plain data or an element: shown as it is
        }

        static bool IsViewModel(object model)
        {
            if (model == null || model is DependencyObject) return false;
            var type = model.GetType();
            return model is IHaveDisplayName
                || type.Name.EndsWith("ViewModel", StringComparison.Ordinal)
                || ViewLocator.LocateTypeForModelType(type) != null;
        }

        /// <summary>A template showing its item through the item's view.</summary>
        internal static DataTemplate CreateTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(ContentControl));
            factory.SetBinding(ModelProperty, new Binding());
            factory.SetValue(Control.IsTabStopProperty, false);
            factory.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            factory.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
            var template = new DataTemplate { VisualTree = factory };
            template.Seal();
            return template;
        }
    }

    /// <summary>
    /// Sets the view's DataContext and applies the name conventions: an element named like a public
    /// method of the view model (a button or menu item) calls it on Click, enabled by a bool
    /// Can&lt;Name&gt; property if there is one; an element named like a public property gets its main
    /// property bound to it, unless that is bound already.
    /// </summary>
    public static class ViewModelBinder
    {
        static readonly ConditionalWeakTable<DependencyObject, object> boundViews = new ConditionalWeakTable<DependencyObject, object>();

        internal static bool IsBoundView(DependencyObject d) => boundViews.TryGetValue(d, out _);

        public static void Bind(object viewModel, DependencyObject view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (view is FrameworkElement fe) fe.DataContext = viewModel;
            else if (view is FrameworkContentElement fce) fce.DataContext = viewModel;

            boundViews.Remove(view);
            boundViews.Add(view, viewModel);
            if (viewModel == null) return;

            if (view is Window window && viewModel is IHaveDisplayName)
                BindTitle(window, viewModel);

            var type = viewModel.GetType();
            foreach (var element in NamedElements(view))
            {
                var name = element.Name;
                // Caliburn.Micro attaches an action to any element named like a method, using that
                // element's default event. This stub does so only for buttons and menu items, and
                // always on Click.
                if ((element is ButtonBase || element is MenuItem) && Message.GetAttach(element) == null
                    && ActionTrigger.SelectMethod(type, name, 0) != null)
                {
                    ActionTrigger.Attach(element, "Click", name, new string[0], viewModel);
                    // Only a bool property counts as the guard here. Caliburn.Micro also accepts a
                    // Can method.
                    var guard = FindProperty(type, "Can" + name);
                    if (guard != null && guard.PropertyType == typeof(bool))
                        BindIfFree(element, UIElement.IsEnabledProperty, viewModel, guard.Name, BindingMode.OneWay);
                    continue;
                }

                var property = FindProperty(type, name);
                if (property != null) ApplyPropertyConvention(element, viewModel, property);
            }
        }

        internal static void BindTitle(Window window, object viewModel)
        {
            // Caliburn.Micro binds the title TwoWay and only when Title is empty. Here the binding
            // is OneWay, and any locally set title, even an empty one, leaves it unbound.
            if (window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
                BindIfFree(window, Window.TitleProperty, viewModel, nameof(IHaveDisplayName.DisplayName), BindingMode.OneWay);
        }

        static void ApplyPropertyConvention(FrameworkElement element, object viewModel, PropertyInfo property)
        {
            var name = property.Name;
            var writable = property.CanWrite && property.GetSetMethod() != null;
            var twoWay = writable ? BindingMode.TwoWay : BindingMode.OneWay;

            if (property.PropertyType == typeof(Visibility))
            {
                BindIfFree(element, UIElement.VisibilityProperty, viewModel, name, BindingMode.OneWay);
                return;
            }

            switch (element)
            {
                case PasswordBox _:
                    break;
                case TextBox textBox:
                    if (BindingOperations.GetBindingBase(textBox, TextBox.TextProperty) == null)
                        textBox.SetBinding(TextBox.TextProperty, new Binding(name)
                        {
                            Source = viewModel,
                            Mode = twoWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        });
                    break;
                case TextBlock textBlock:
                    BindIfFree(textBlock, TextBlock.TextProperty, viewModel, name, BindingMode.OneWay);
                    break;
                case ToggleButton toggle:
                    BindIfFree(toggle, ToggleButton.IsCheckedProperty, viewModel, name, twoWay);
                    break;
                case ButtonBase _:
                    // Caliburn.Micro's button convention binds Content to the property of the
                    // button's name. This stub leaves it unbound.
                    break;                                  // buttons act; their content stays
                case HeaderedItemsControl headered when !IsCollection(property.PropertyType):
                    BindIfFree(headered, HeaderedItemsControl.HeaderProperty, viewModel, name, BindingMode.OneWay);
                    break;
                case Selector selector:
                    if (!IsCollection(property.PropertyType) && property.PropertyType != typeof(object)) break;
                    if (BindItemsSource(selector, viewModel, property))
                        ApplyItemTemplates(selector, property);
                    var selected = FindSelectedProperty(viewModel.GetType(), name);
                    if (selected != null)
                        BindIfFree(selector, Selector.SelectedItemProperty, viewModel, selected.Name,
                            selected.CanWrite && selected.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay);
                    break;
                case ItemsControl itemsControl:
                    if (BindItemsSource(itemsControl, viewModel, property))
                        ApplyItemTemplates(itemsControl, property);
                    break;
                case ContentControl contentControl:
                    if (BindingOperations.GetBindingBase(contentControl, ContentControl.ContentProperty) == null
                        && BindingOperations.GetBindingBase(contentControl, View.ModelProperty) == null
                        && contentControl.ReadLocalValue(ContentControl.ContentProperty) == DependencyProperty.UnsetValue)
                        contentControl.SetBinding(View.ModelProperty, new Binding(name) { Source = viewModel, Mode = BindingMode.OneWay });
                    break;
                case ProgressBar progressBar:
                    BindIfFree(progressBar, RangeBase.ValueProperty, viewModel, name, BindingMode.OneWay);
                    break;
                case RangeBase range:
                    BindIfFree(range, RangeBase.ValueProperty, viewModel, name, twoWay);
                    break;
                case Image image:
                    BindIfFree(image, Image.SourceProperty, viewModel, name, BindingMode.OneWay);
                    break;
            }
        }

        static bool BindItemsSource(ItemsControl control, object viewModel, PropertyInfo property)
        {
            if (!IsCollection(property.PropertyType) && property.PropertyType != typeof(object)) return false;
            if (BindingOperations.GetBindingBase(control, ItemsControl.ItemsSourceProperty) != null
                || control.ReadLocalValue(ItemsControl.ItemsSourceProperty) != DependencyProperty.UnsetValue
                || control.Items.Count > 0)
                return false;                                       // items given in XAML
            control.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name) { Source = viewModel, Mode = BindingMode.OneWay });
            return true;
        }

        /// <summary>Items that are screens are shown through their views; tab headers show DisplayName.</summary>
        static void ApplyItemTemplates(ItemsControl control, PropertyInfo property)
        {
            var itemType = ItemTypeOf(property.PropertyType);
            if (itemType == null) return;
            var isScreen = typeof(IHaveDisplayName).IsAssignableFrom(itemType);
            // Caliburn.Micro applies its default item template to any item type that is not a
            // value type or string, whether or not a view exists for it.
            if (!isScreen && ViewLocator.LocateTypeForModelType(itemType) == null) return;

            var free = control.ItemTemplate == null && control.ItemTemplateSelector == null
                && string.IsNullOrEmpty(control.DisplayMemberPath)
                && BindingOperations.GetBindingBase(control, ItemsControl.ItemTemplateProperty) == null;
            if (control is TabControl tabs)
            {
                if (free && isScreen) tabs.DisplayMemberPath = nameof(IHaveDisplayName.DisplayName);
                if (tabs.ContentTemplate == null && tabs.ContentTemplateSelector == null)
                    tabs.ContentTemplate = View.CreateTemplate();
            }
            else if (free)
            {
                control.ItemTemplate = View.CreateTemplate();
            }
        }

        static bool IsCollection(Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        static Type ItemTypeOf(Type collectionType)
        {
            var enumerable = collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? collectionType
                : collectionType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }

        /// <summary>Books -> SelectedBook, Categories -> SelectedCategory, Boxes -> SelectedBox, Items -> SelectedItem.</summary>
        static PropertyInfo FindSelectedProperty(Type type, string collectionName)
        {
            // Only the Selected prefix is tried. Caliburn.Micro also looks for Active and Current
            // followed by the singular name.
            var singulars = new List<string>();
            if (collectionName.EndsWith("ies")) singulars.Add(collectionName.Substring(0, collectionName.Length - 3) + "y");
            if (collectionName.EndsWith("es")) singulars.Add(collectionName.Substring(0, collectionName.Length - 2));
            if (collectionName.EndsWith("s")) singulars.Add(collectionName.Substring(0, collectionName.Length - 1));
            return singulars.Select(s => FindProperty(type, "Selected" + s)).FirstOrDefault(p => p != null);
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            // Most derived first, so a property hidden with 'new' does not make this ambiguous.
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanRead && property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        static void BindIfFree(FrameworkElement element, DependencyProperty property, object source, string path, BindingMode mode)
        {
            if (BindingOperations.GetBindingBase(element, property) != null) return;
            element.SetBinding(property, new Binding(path) { Source = source, Mode = mode });
        }

        /// <summary>
        /// Named elements below the view, not descending into nested views (user controls, windows,
        /// or anything already bound) whose names belong to them.
        /// </summary>
        static List<FrameworkElement> NamedElements(DependencyObject root)
        {
            var found = new List<FrameworkElement>();
            var names = new HashSet<string>();
            var pending = new Stack<object>();
            foreach (var child in LogicalTreeHelper.GetChildren(root)) pending.Push(child);
            while (pending.Count > 0)
            {
                var node = pending.Pop() as DependencyObject;
                if (node == null) continue;
                if (node is FrameworkElement element)
                {
                    if (!string.IsNullOrEmpty(element.Name) && names.Add(element.Name)) found.Add(element);
                    if (element is UserControl || element is Window || IsBoundView(element)) continue;
                }
                foreach (var child in LogicalTreeHelper.GetChildren(node)) pending.Push(child);
            }
            return found;
        }
    }

    /// <summary>
    /// Caliburn.Micro's IWindowManager also has ShowPopup, which this stub does not declare.
    /// </summary>
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// Shows a view model in a window: its view (wrapped in a new Window unless it is one), bound,
    /// with the settings applied to the Window's properties by name. The screen is activated before
    /// the window shows and closed when it closes. (<c>context</c> is accepted and not used: there is
    /// one view per view model.)
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, settings).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, settings).Show();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, IDictionary<string, object> settings)
        {
            if (rootModel == null) throw new ArgumentNullException(nameof(rootModel));

            var view = ViewLocator.LocateForModel(rootModel);
            ViewModelBinder.Bind(rootModel, view);

            var window = view as Window;
            var wrapped = window == null;
            if (wrapped)
            {
                window = new Window
                {
                    Content = view,
                    DataContext = rootModel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                if (rootModel is IHaveDisplayName) ViewModelBinder.BindTitle(window, rootModel);
            }

            // Only dialogs get an inferred owner here. Caliburn.Micro also gives a wrapped
            // non-dialog window the active window as owner and centres it on that window.
            if (isDialog && window.Owner == null)
            {
                var owner = InferOwner(window);
                if (owner != null)
                {
                    window.Owner = owner;
                    if (wrapped) window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }

            ApplySettings(window, settings);

            var screen = rootModel as Screen;
            screen?.SetHost(window, isDialog);
            (rootModel as IActivate)?.Activate();
            // Caliburn.Micro also hooks Closing to ask an IGuardClose model whether it may close,
            // and it closes the window when the model is deactivated. Neither happens here.
            window.Closed += (sender, e) =>
            {
                screen?.ClearHost(window);
                (rootModel as IDeactivate)?.Deactivate(true);
            };
            return window;
        }

        static Window InferOwner(Window window)
        {
            var application = Application.Current;
            if (application == null) return null;
            var owner = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && !ReferenceEquals(w, window))
                ?? application.MainWindow;
            return owner != null && !ReferenceEquals(owner, window) && owner.IsVisible ? owner : null;
        }

        /// <summary>Each setting names a public property of the window; unknown names are ignored.</summary>
        static void ApplySettings(Window window, IDictionary<string, object> settings)
        {
            if (settings == null) return;
            var type = window.GetType();
            foreach (var setting in settings)
            {
                var property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => p.Name == setting.Key && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0);
                // The value goes through Coercion.To first, whereas Caliburn.Micro assigns the
                // setting as it is.
                if (property != null)
                    property.SetValue(window, Coercion.To(setting.Value, property.PropertyType), null);
            }
        }

        /// <summary>Used by Screen.TryClose.</summary>
        internal static void CloseHost(object host, bool isDialog, bool? dialogResult)
        {
            if (!(host is Window window)) return;
            if (isDialog && dialogResult.HasValue)
            {
                try
                {
                    window.DialogResult = dialogResult;     // closes the dialog
                    return;
                }
                catch (InvalidOperationException)
                {
                    // not (or no longer) showing as a dialog: close it plainly
                }
            }
            window.Close();
        }
    }
}
