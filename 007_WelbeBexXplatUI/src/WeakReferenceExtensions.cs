namespace WelbeBex.Xplat
{
    public static class WeakReferenceExtensions
    {
        /// <summary>
        /// The target, or null once it has been collected.
        /// </summary>
        public static T Get<T>(this WeakReference<T> reference) where T : class => reference.TryGetTarget(out var target) ? target : null;
    }
}
