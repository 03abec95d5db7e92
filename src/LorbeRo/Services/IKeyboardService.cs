/*
 * Hides the on-screen keyboard.
 */
namespace LorbeRo.Services
{
	public interface IKeyboardService
	{
		void HideKeyboard();
	}
}
