/*
 * Pairs a display name with a value for list and combo controls, which show an item's ToString:
 * here FriendlyName, or empty.
 */
namespace Talvezo.DotNet.WinUtils.WinForms
{
    public class ControlItem<T>
    {
        public string FriendlyName { get; set; }

        public T Value { get; set; }

        public ControlItem(string friendlyName, T value)
        {
            FriendlyName = friendlyName;
            Value = value;
        }

        public override string ToString()
        {
            return FriendlyName ?? "";
        }
    }
}
