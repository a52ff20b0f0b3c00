namespace WelbeBex.Xplat
{
    /// <summary>
    /// The values from From to To.
    /// </summary>
    public record Range<T>(T From, T To) where T : IComparable<T>;
}
