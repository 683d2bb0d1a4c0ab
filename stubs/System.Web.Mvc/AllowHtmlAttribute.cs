// Stand-in for System.Web.Mvc (ASP.NET MVC), which no registry here serves. It is a plain
// stand-in: only the [AllowHtml] marker that ExportToPdfModel puts on its properties. It carries
// no request validation; nothing in this desktop program reads it.
namespace System.Web.Mvc
{
    /// <summary>Marks a property whose value may hold HTML markup.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class AllowHtmlAttribute : Attribute
    {
    }
}
