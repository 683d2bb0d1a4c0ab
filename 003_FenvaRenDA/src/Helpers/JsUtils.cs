namespace FenvaRen.DA.Helpers
{
    /// <summary>
    /// Hands one value to the page's scripts as a registered object.
    /// </summary>
    public class JsUtils<T>
    {
        public JsUtils(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
