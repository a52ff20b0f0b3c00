/*
 * Holds one selectable option as a plain value: an id, its place in the ordering, and whether it
 * is currently selected.
 */
namespace Pelnetix.Models
{
    public class StrengthSelectionOption
    {
        public string Id;
        public int Order;
        public bool IsSelected;

        public StrengthSelectionOption(string id, int order, bool isSelected)
        {
            Id = id;
            Order = order;
            IsSelected = isSelected;
        }
    }
}
