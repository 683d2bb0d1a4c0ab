// Stand-in for Caliburn.Micro v3 (not served by any registry here): the bootstrapper base and a
// simple dependency-injection container.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Derive, call <see cref="Initialize"/> from the constructor, override Configure and the
    /// container hooks, and show the first view model from OnStartup with DisplayRootViewFor.
    /// </summary>
    public abstract class BootstrapperBase
    {
        bool initialized;
        IWindowManager defaultWindowManager;

        /// <summary>Calls Configure and has Application.Startup call OnStartup.</summary>
        protected void Initialize()
        {
            if (initialized) return;
            initialized = true;

            var application = Application.Current;
            if (application != null)
                application.Startup += (sender, e) => OnStartup(sender, e);
            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>Without an override: a WindowManager for IWindowManager, else a new instance.</summary>
        protected virtual object GetInstance(Type service, string key)
        {
            if (service == typeof(IWindowManager))
                return defaultWindowManager ?? (defaultWindowManager = new WindowManager());
            return service != null && !service.IsAbstract && !service.IsInterface ? Activator.CreateInstance(service) : null;
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            var instance = GetInstance(service, null);
            return instance == null ? Enumerable.Empty<object>() : new[] { instance };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            DisplayRootViewFor(typeof(TViewModel), settings);
        }

        /// <summary>Shows the view model got from GetInstance in a window that becomes the main window.</summary>
        protected void DisplayRootViewFor(Type viewModelType, IDictionary<string, object> settings = null)
        {
            var viewModel = GetInstance(viewModelType, null)
                ?? throw new InvalidOperationException("GetInstance returned nothing for " + viewModelType + ".");
            var windowManager = GetInstance(typeof(IWindowManager), null) as IWindowManager ?? new WindowManager();
            windowManager.ShowWindow(viewModel, null, settings);

            var application = Application.Current;
            var window = application?.Windows.OfType<Window>().FirstOrDefault(w => ReferenceEquals(w.DataContext, viewModel));
            if (window != null) application.MainWindow = window;
        }
    }

    /// <summary>
    /// Registrations by service type and optional key. Singletons are made once, per-request ones
    /// each time; instances are built with their public constructor taking the most parameters,
    /// each resolved from the container. An unregistered concrete class is built the same way.
    /// </summary>
    public class SimpleContainer
    {
        sealed class Entry
        {
            public Type Service;
            public string Key;
            public Func<SimpleContainer, object> Create;
        }

        readonly List<Entry> entries = new List<Entry>();

        public SimpleContainer Singleton<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            object instance = null;
            var gate = new object();
            Register(typeof(TService), key, container =>
            {
                lock (gate)
                    return instance ?? (instance = container.BuildInstance(typeof(TImplementation)));
            });
            return this;
        }

        public SimpleContainer PerRequest<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            Register(typeof(TService), key, container => container.BuildInstance(typeof(TImplementation)));
            return this;
        }

        void Register(Type service, string key, Func<SimpleContainer, object> create)
        {
            lock (entries)
                entries.Add(new Entry { Service = service, Key = key, Create = create });
        }

        /// <summary>The first registration for the service (and key, when given); an unregistered class is built.</summary>
        public object GetInstance(Type service, string key)
        {
            var entry = Find(service, key).FirstOrDefault();
            if (entry != null) return entry.Create(this);
            if (key == null && service != null && service.IsClass && !service.IsAbstract && service != typeof(string) && !service.IsArray)
                return BuildInstance(service);
            return null;
        }

        public IEnumerable<object> GetAllInstances(Type service)
        {
            return Find(service, null).Select(e => e.Create(this)).ToList();
        }

        /// <summary>Fills the instance's public settable properties of registered types that are null.</summary>
        public void BuildUp(object instance)
        {
            if (instance == null) return;
            foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0) continue;
                if (!property.CanRead || property.GetGetMethod() == null || property.GetValue(instance, null) != null) continue;
                if (!Find(property.PropertyType, null).Any()) continue;
                property.SetValue(instance, GetInstance(property.PropertyType, null), null);
            }
        }

        IEnumerable<Entry> Find(Type service, string key)
        {
            lock (entries)
                return entries.Where(e =>
                    (service == null || e.Service == service) &&
                    (key == null || e.Key == key) &&
                    (service != null || key != null)).ToList();
        }

        object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault()
                ?? throw new InvalidOperationException(type + " has no public constructor.");

            var arguments = constructor.GetParameters().Select(p =>
            {
                var value = GetInstance(p.ParameterType, null);
                if (value == null && p.HasDefaultValue) return p.DefaultValue;
                return value ?? Coercion.DefaultOf(p.ParameterType);
            }).ToArray();

            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
