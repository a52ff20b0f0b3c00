namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// A message over the screen with a title, a message and buttons; in Progress mode a title and a
    /// spinner. Only one alert is open at a time: opening one closes the one before. Pressing a
    /// button closes the alert, then calls the button's handler.
    /// </summary>
    public partial class Alert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public AlertMode Mode { get; set; }
        public Button PrimaryButton { get; set; }
        public Button[] SecondaryButtons { get; set; }

        /// <summary>
        /// A tap beside the alert (or Back) closes it without calling a handler.
        /// </summary>
        public bool Cancellable { get; set; }

        public enum ButtonType
        {
            Default,
            Important,
            Destructive,
            Ok = Default,
        }

        public class Button
        {
            public string Label { get; set; }
            public Action Handler { get; set; }
            public ButtonType Type { get; set; }

            public static implicit operator Button(string label) => new Button { Label = label };
        }

        /// <summary>
        /// The primary button first, then the secondary ones.
        /// </summary>
        public IEnumerable<Button> Buttons => new[] { PrimaryButton }.Concat(SecondaryButtons ?? Array.Empty<Button>()).Where(b => b != null);
    }
}
