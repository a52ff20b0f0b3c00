namespace WelbeBex.Xplat.UI
{
	/// <summary>
	/// Defines what happens when another item is
	/// selected or deselected. If you choose to
	/// select the items anyway, it's recommended
	/// you use this to detect whether you want to
	/// deselect the items, if it isn't an automatic
	/// deselection as caused by your others.
	/// </summary>
	/// <remarks>
	/// This should account for items disabled through the
	/// binder -using SelectionEnabled. If using this, you
	/// need only account for preventing other selections from
	/// happening.
	/// </remarks>
	public enum SelectionFallthrough
	{
		/// <summary>
		/// Prevents any selections from happening unless the item was
		/// selected programatically.
		/// </summary>
		Never = 0,
		/// <summary>
		/// Allows other items to be selected; no other items will
		/// deselected because of this other selection made
		/// </summary>
		OnSelection,
		/// <summary>
		/// Allows items to be selected; other items will be deselected,
		/// regardless of their Selection Enabled flag.
		/// </summary>
		OnDeselection,
		/// <summary>
		/// Allows items to be selected; these selections will be treated
		/// in the same way as user interaction only. Programmatic selections
		/// will not be handled in the same way.
		/// </summary>
		Always
	}
}
