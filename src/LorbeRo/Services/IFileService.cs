/*
 * Returns the root path used for file storage.
 */
namespace LorbeRo.Services
{
	public interface IFileService
	{
		string GetRootPath();
	}
}
