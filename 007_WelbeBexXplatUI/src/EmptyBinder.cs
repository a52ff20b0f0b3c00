/*
 * Stands in for a list with one section that holds a single EmptyItem and no section headers. The
 * item's data is whatever the message delegate returns, and binding and actioning do nothing.
 */
using System;
using WelbeBex.Xplat.UI.Droid;
using WelbeBex.Xplat.UI;
namespace WelbeBex.Xplat.UI;

public class EmptyBinder : ICollectionViewBinder
{
    readonly Func<string> message;
    
    public EmptyBinder(Func<string> message)
    {
        this.message = message;
    }

    public void BindItem(ICollectionViewItem item, Position position)
    {
    }

    public void BindSectionHeader(ICollectionViewItem item, int section)
    {
    }

    public bool DisplaySectionHeaders()
    {
        return false;
    }

    public object GetDataForItem(Position position)
    {
        // The delegate is called on every request rather than cached, so the shown text can change
        // between reloads.
        return message();
    }

    public object GetDataForSectionHeader(int section)
    {
        return null;
    }

    public int GetItemCount(int section)
    {
        return 1;
    }

    public int GetSectionCount()
    {
        return 1;
    }

    public Type GetTypeForItem(Position position)
    {
        return typeof(EmptyItem);
    }

    public Type GetTypeForSectionHeader(int section)
    {
        return typeof(EmptyItem);
    }

    public void OnItemActioned(Position position)
    {
    }
}
