namespace FenvaRen.DA
{
    /// <summary>
    /// The application's main window model, the root the bootstrapper shows.
    /// </summary>
    public interface IShell
    {
    }
}
