// Stand-in for Caliburn.Micro v3 (not served by any registry here): the Message.Attach attached
// property ("[Event X] = [Action Y($source)]; ..."), ActionExecutionContext and the action
// machinery the name conventions share.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    /// <summary>What an action sees when its method takes <c>$executionContext</c>.</summary>
    public class ActionExecutionContext
    {
        /// <summary>The element the message is attached to.</summary>
        public FrameworkElement Source { get; set; }

        /// <summary>The event's arguments (e.g. a KeyEventArgs).</summary>
        public object EventArgs { get; set; }

        /// <summary>The view the source belongs to.</summary>
        public DependencyObject View { get; set; }

        /// <summary>The object whose method is invoked.</summary>
        public object Target { get; set; }

        /// <summary>
        /// Caliburn.Micro's ActionExecutionContext also carries the ActionMessage and a CanExecute
        /// guard; this one holds only these five properties.
        /// </summary>
        public MethodInfo Method { get; set; }
    }

    /// <summary>
    /// <c>cal:Message.Attach</c>: messages separated by ';', each
    /// <c>[Event Name] = [Action Method(arg, ...)]</c>, or just <c>Method(arg, ...)</c> for the
    /// element's default event (Click for buttons and menu items). Arguments: <c>$source</c>,
    /// <c>$dataContext</c>, <c>$eventArgs</c>, <c>$executionContext</c>, <c>$view</c>, <c>null</c>, or a
    /// literal ('quoted' or bare), converted to the parameter's type. The method is looked up when
    /// the event fires, on the DataContext of the element or of the nearest ancestor that has it.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        static readonly ConditionalWeakTable<DependencyObject, List<ActionTrigger>> attached =
            new ConditionalWeakTable<DependencyObject, List<ActionTrigger>>();

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (attached.TryGetValue(d, out var previous))
            {
                foreach (var trigger in previous) trigger.Detach();
                attached.Remove(d);
            }

            var text = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(text) || DesignerProperties.GetIsInDesignMode(d)) return;

            var triggers = new List<ActionTrigger>();
            foreach (var message in Parse(text))
            {
                var eventName = message.EventName ?? ActionTrigger.DefaultEventName(d);
                triggers.Add(ActionTrigger.Attach(d, eventName, message.MethodName, message.Arguments, null));
            }
            attached.Add(d, triggers);
        }

        internal sealed class ParsedMessage
        {
            public string EventName;
            public string MethodName;
            public string[] Arguments;
        }

        static readonly Regex EventPart = new Regex(@"^\[\s*Event\s+([^\]\s]+)\s*\]\s*=\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex ActionPart = new Regex(@"^\[\s*Action\s+(.*)\]$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        internal static List<ParsedMessage> Parse(string text)
        {
            var result = new List<ParsedMessage>();
            foreach (var part in Split(text, ';'))
            {
                var s = part.Trim();
                if (s.Length == 0) continue;

                var message = new ParsedMessage();
                var eventMatch = EventPart.Match(s);
                if (eventMatch.Success)
                {
                    message.EventName = eventMatch.Groups[1].Value;
                    s = eventMatch.Groups[2].Value.Trim();
                }
                var actionMatch = ActionPart.Match(s);
                if (actionMatch.Success) s = actionMatch.Groups[1].Value.Trim();

                var open = s.IndexOf('(');
                if (open < 0)
                {
                    message.MethodName = s;
                    message.Arguments = new string[0];
                }
                else
                {
                    var close = s.LastIndexOf(')');
                    if (close < open) throw new FormatException("Message.Attach: missing ')' in \"" + part.Trim() + "\".");
                    message.MethodName = s.Substring(0, open).Trim();
                    var inner = s.Substring(open + 1, close - open - 1);
                    message.Arguments = inner.Trim().Length == 0
                        ? new string[0]
                        : Split(inner, ',').Select(a => a.Trim()).ToArray();
                }
                if (message.MethodName.Length == 0) throw new FormatException("Message.Attach: no method in \"" + part.Trim() + "\".");
                result.Add(message);
            }
            return result;
        }

        /// <summary>Splits on <paramref name="separator"/> outside quotes, brackets and parentheses.</summary>
        static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (var c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }
    }

    /// <summary>One event of one element wired to one method, by Message.Attach or by convention.</summary>
    internal sealed class ActionTrigger
    {
        readonly DependencyObject source;
        readonly EventInfo eventInfo;
        readonly string methodName;
        readonly string[] arguments;
        readonly object fixedTarget;      // conventions: the view model; Message.Attach: found when fired
        Delegate handler;

        ActionTrigger(DependencyObject source, EventInfo eventInfo, string methodName, string[] arguments, object fixedTarget)
        {
            this.source = source;
            this.eventInfo = eventInfo;
            this.methodName = methodName;
            this.arguments = arguments;
            this.fixedTarget = fixedTarget;
        }

        public static ActionTrigger Attach(DependencyObject source, string eventName, string methodName, string[] arguments, object fixedTarget)
        {
            var eventInfo = source.GetType().GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo == null)
                throw new InvalidOperationException(source.GetType().Name + " has no event named '" + eventName + "' (action " + methodName + ").");

            var trigger = new ActionTrigger(source, eventInfo, methodName, arguments, fixedTarget);

            // A handler of the event's own delegate type that forwards (sender, args) to Fire.
            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var call = Expression.Call(
                Expression.Constant(trigger),
                typeof(ActionTrigger).GetMethod(nameof(Fire), BindingFlags.NonPublic | BindingFlags.Instance),
                parameters.Length > 0 ? (Expression)Expression.Convert(parameters[0], typeof(object)) : Expression.Constant(null, typeof(object)),
                parameters.Length > 1 ? (Expression)Expression.Convert(parameters[1], typeof(object)) : Expression.Constant(null, typeof(object)));
            trigger.handler = Expression.Lambda(eventInfo.EventHandlerType, call, parameters).Compile();
            eventInfo.AddEventHandler(source, trigger.handler);
            return trigger;
        }

        public void Detach() => eventInfo.RemoveEventHandler(source, handler);

        public static string DefaultEventName(DependencyObject element)
        {
            if (element is ButtonBase || element is MenuItem || element is Hyperlink) return "Click";
            if (element is TextBoxBase) return "TextChanged";
            if (element is PasswordBox) return "PasswordChanged";
            if (element is Selector) return "SelectionChanged";
            if (element is RangeBase) return "ValueChanged";
            // Caliburn.Micro's conventions give most other elements Loaded as their default event,
            // with MouseLeftButtonUp only for shapes, so an unlisted element here fires on a mouse
            // release rather than on loading.
            return "MouseLeftButtonUp";
        }

        /// <summary>
        /// No guard is consulted here: Caliburn.Micro looks for a Can-prefixed property or method
        /// beside the action and disables the element or skips the call while it is false, whereas
        /// this stub invokes a found method without such a check.
        /// </summary>
        void Fire(object sender, object eventArgs)
        {
            // These events bubble: a click on a sub-menu item also reaches its parent menu item,
            // a selection in a nested list reaches the outer one. Only the element's own counts.
            if (eventArgs is RoutedEventArgs routed && !ReferenceEquals(routed.OriginalSource, source)
                && (routed.RoutedEvent == MenuItem.ClickEvent
                    || routed.RoutedEvent == Selector.SelectionChangedEvent
                    || routed.RoutedEvent == TextBoxBase.TextChangedEvent))
                return;

            object target = null;
            MethodInfo method = null;
            foreach (var candidate in CandidateTargets())
            {
                method = SelectMethod(candidate.GetType(), methodName, arguments.Length);
                if (method != null)
                {
                    target = candidate;
                    break;
                }
            }
            if (method == null)
                throw new InvalidOperationException("No target found for method " + methodName + " (event " + eventInfo.Name + " of " + source.GetType().Name + ").");

            var context = new ActionExecutionContext
            {
                Source = source as FrameworkElement,
                EventArgs = eventArgs,
                View = FindView(source),
                Target = target,
                Method = method
            };

            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (i < arguments.Length)
                    values[i] = Coercion.To(Resolve(arguments[i], context), p.ParameterType);
                else if (p.HasDefaultValue)
                    values[i] = p.DefaultValue;
                else if (p.IsOptional)
                    values[i] = Type.Missing;
                else
                    values[i] = Coercion.DefaultOf(p.ParameterType);
            }

            try
            {
                // The method's return value is dropped, while Caliburn.Micro runs a returned
                // IResult or IEnumerable<IResult> as a coroutine; also, its exception reaches the
                // event's raiser unwrapped here, not as the TargetInvocationException that
                // Caliburn.Micro's plain Invoke lets through.
                method.Invoke(target, values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        object Resolve(string argument, ActionExecutionContext context)
        {
            switch (argument.ToLowerInvariant())
            {
                case "$source": return source;
                case "$datacontext": return DataContextOf(source);
                case "$eventargs": return context.EventArgs;
                case "$executioncontext": return context;
                case "$view": return context.View;
                case "null": return null;
            }
            if (argument.Length >= 2 && (argument[0] == '\'' || argument[0] == '"') && argument[argument.Length - 1] == argument[0])
                return argument.Substring(1, argument.Length - 2);
            return argument;
        }

        IEnumerable<object> CandidateTargets()
        {
            if (fixedTarget != null)
            {
                yield return fixedTarget;
                yield break;
            }
            object last = null;
            for (var node = source; node != null; node = ParentOf(node))
            {
                var dataContext = DataContextOf(node);
                if (dataContext != null && !ReferenceEquals(dataContext, last))
                {
                    last = dataContext;
                    yield return dataContext;
                }
            }
        }

        /// <summary>
        /// The public instance method of that name taking exactly <paramref name="count"/>
        /// parameters; else the one taking the most below that count; else the one taking the
        /// fewest (the rest get their defaults).
        /// </summary>
        internal static MethodInfo SelectMethod(Type type, string name, int count)
        {
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && !m.IsSpecialName && !m.IsGenericMethodDefinition && m.DeclaringType != typeof(object))
                .ToList();
            if (methods.Count == 0) return null;
            return methods.FirstOrDefault(m => m.GetParameters().Length == count)
                ?? methods.Where(m => m.GetParameters().Length < count).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault()
                ?? methods.OrderBy(m => m.GetParameters().Length).First();
        }

        static object DataContextOf(DependencyObject d)
        {
            if (d is FrameworkElement fe) return fe.DataContext;
            if (d is FrameworkContentElement fce) return fce.DataContext;
            return null;
        }

        internal static DependencyObject ParentOf(DependencyObject d)
        {
            if (d is ContextMenu menu && menu.PlacementTarget != null) return menu.PlacementTarget;
            if (d is FrameworkElement fe && fe.Parent != null) return fe.Parent;
            if (d is FrameworkContentElement fce && fce.Parent != null) return fce.Parent;
            if (d is Visual || d is Visual3D)
            {
                var visualParent = VisualTreeHelper.GetParent(d);
                if (visualParent != null) return visualParent;
            }
            if (d is FrameworkElement templated) return templated.TemplatedParent;
            return null;
        }

        /// <summary>The nearest ancestor (or self) bound by ViewModelBinder; else the root.</summary>
        static DependencyObject FindView(DependencyObject d)
        {
            DependencyObject last = d;
            for (var node = d; node != null; node = ParentOf(node))
            {
                if (ViewModelBinder.IsBoundView(node)) return node;
                last = node;
            }
            return last;
        }
    }

    internal static class Coercion
    {
        public static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        /// <summary>Converts a value (often a string from XAML or settings) to the wanted type.</summary>
        public static object To(object value, Type type)
        {
            if (value == null) return DefaultOf(type);
            if (type.IsInstanceOfType(value)) return value;

            var nullableOf = Nullable.GetUnderlyingType(type);
            var underlying = nullableOf ?? type;
            if (value is string text)
            {
                if (text.Length == 0 && (nullableOf != null || !type.IsValueType)) return null;
                var converter = TypeDescriptor.GetConverter(underlying);
                if (converter != null && converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromInvariantString(text);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying) && !underlying.IsEnum)
                return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            if (underlying.IsEnum && (value is int || value is long || value is short || value is byte))
                return Enum.ToObject(underlying, value);
            return value;
        }
    }
}
