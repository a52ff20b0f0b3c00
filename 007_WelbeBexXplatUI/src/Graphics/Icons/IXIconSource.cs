namespace WelbeBex.Graphics.Icons
{
    /// <summary>
    /// A set of icons looked up by name.
    /// </summary>
    public interface IXIconSource
    {
        /// <summary>
        /// Null when the set has no icon of that name.
        /// </summary>
        XIconData? GetIconData(string iconName);
    }
}
