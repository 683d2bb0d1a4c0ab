using System.Text.RegularExpressions;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    public static class EpubReaderUtils
    {
        /// <summary>
        /// Regex options for the book's markup: case-insensitive and compiled.
        /// </summary>
        public const RegexOptions REO_ci = RegexOptions.IgnoreCase | RegexOptions.Compiled;
    }
}
