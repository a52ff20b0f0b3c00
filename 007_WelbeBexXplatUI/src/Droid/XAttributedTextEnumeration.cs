namespace WelbeBex.Xplat.UI
{
    public static class XAttributedTextEnumeration
    {
        /// <summary>
        /// Calls back with each attribute (span) of type T over the range, in order, while the
        /// callback returns true.
        /// </summary>
        public static void EnumerateAttributes<T>(this XAttributedText text, int start, int length, Func<T, bool> callback)
        {
            foreach (var span in text.GetSpans(start, start + length, Java.Lang.Class.FromType(typeof(T))))
            {
                if (span is T attribute && !callback(attribute))
                {
                    return;
                }
            }
        }
    }
}
