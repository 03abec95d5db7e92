/*
 * Camera choice; Rear is 0 and so the default value.
 */
namespace Xamarin.Controls
{
	public enum CameraOptions
	{
		Rear = 0, 
		Front = 1  
	}
}
