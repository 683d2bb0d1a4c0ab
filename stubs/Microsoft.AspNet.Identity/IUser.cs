// Stand-in for Microsoft.AspNet.Identity (ASP.NET Identity), which no registry here serves:
// only the IUser<TKey> interface that the web API's account object implements.
namespace Microsoft.AspNet.Identity
{
    public interface IUser<out TKey>
    {
        TKey Id { get; }

        string UserName { get; set; }
    }
}
