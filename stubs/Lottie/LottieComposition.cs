// Stand-in for Lottie's LottieComposition (Com.Airbnb.Lottie): the frame range and frame rate of an animation, read from its JSON ("ip", "op", "fr").
using System.Text.Json;

namespace Com.Airbnb.Lottie
{
    public class LottieComposition : Java.Lang.Object
    {
        public float StartFrame { get; private set; }

        public float EndFrame { get; private set; }

        public float FrameRate { get; private set; }

        internal static LottieComposition FromJson(string json)
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            return new LottieComposition
            {
                StartFrame = root.GetProperty("ip").GetSingle(),
                EndFrame = root.GetProperty("op").GetSingle(),
                FrameRate = root.GetProperty("fr").GetSingle(),
            };
        }
    }
}
