using Xamarin.Forms;

namespace LorbeRo.Effects
{
    /// <summary>
    /// A label's text shadow; the platform effect "Shadow.ShadowEffect" draws it.
    /// </summary>
    public class ShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
        public Color Color { get; set; }

        public ShadowEffect() : base("Shadow.ShadowEffect")
        {
        }
    }
}
