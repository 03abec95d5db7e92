/*
 * Declares a Xamarin.Forms view with a bindable Camera option that defaults to Rear.
 */
using Xamarin.Forms;

namespace Xamarin.Controls
{
    public class CameraPreview : View
    {
        public static readonly BindableProperty CameraProperty =
              BindableProperty.Create(
                 propertyName: "Camera",
                 returnType: typeof(CameraOptions),
                 declaringType: typeof(CameraPreview),
                 defaultValue: CameraOptions.Rear);

        public CameraOptions Camera
        {
            get => (CameraOptions)GetValue(CameraProperty);

            set
            {
                // Setting the same value returns early. Otherwise SetValue stores it, and
                // OnPropertyChanged takes the caller name, Camera.
                if (Camera == value) return;
                SetValue(CameraProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
