/*
 * Scales a size so its larger side is at most maxValue while keeping the aspect ratio, and it
 * never enlarges.
 */
using System;
using Xamarin.Forms;

namespace TaltaRex.Addins
{
    public static class SizeHelper
    {
        public static Size Resize(this Size oldSize, int maxValue)
        {
            double r = oldSize.Width / oldSize.Height;
            int newWidth; 
            int newHeight;

            // For example, 4000x3000 with maxValue 1000 gives r≈1.333, width 1000 and height 750.
            // A square has r = 1 and takes the portrait branch.
            if (r > 1) //Landscape
            {
                newWidth = (int)Math.Min(oldSize.Width, maxValue);
                newHeight = (int)Math.Truncate((newWidth / r) + 0.5);
            }
            else      //Portret
            {
                newHeight = (int)Math.Min(oldSize.Height, maxValue);
                newWidth = (int)Math.Truncate((newHeight * r) + 0.5);
            }
            return new Size(newWidth, newHeight);
        }
    }
}
