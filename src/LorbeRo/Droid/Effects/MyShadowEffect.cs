/*
 * Copies the radius, X and Y offsets and color of the ShadowEffect attached to a Xamarin.Forms
 * element onto the shadow layer of the Android TextView behind it.
 */
using LorbeRo.Effects;

using Android.Graphics;
using Android.Widget;
using LorbeRo.Droid.Effects;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Shadow")]
[assembly: ExportEffect(typeof(MyShadowEffect), "ShadowEffect")]

namespace LorbeRo.Droid.Effects {
    public class MyShadowEffect : PlatformEffect {
        protected override void OnAttached() {
            try {
                // Controls that are not a TextView give null here, so the effect is looked up but
                // nothing is drawn.
                var label = Control as TextView;
                ShadowEffect effect = (ShadowEffect)Element.Effects.FirstOrDefault(e => e is ShadowEffect);
                if (effect != null) {
                    float radius = effect.Radius;
                    float distanceX = effect.DistanceX;
                    float distanceY = effect.DistanceY;
                    Android.Graphics.Color color = effect.Color.ToAndroid();

                    if (label != null) {
                        label.SetShadowLayer(radius, distanceX, distanceY, color);
                    }
                }
            }
            catch (Exception ex) {
                // Any failure is logged rather than propagated, so attaching the effect does not
                // throw.
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Nothing is undone here, so the shadow layer stays on the control after detach.
        /// </summary>
        protected override void OnDetached()
        {
            
        }
    }
}
