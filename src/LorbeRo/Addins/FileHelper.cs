using System.Threading.Tasks;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace LorbeRo.Addins
{
    public static class FileHelper
    {
        /// <summary>
        /// Null when the user picks nothing.
        /// </summary>
        public static Task<FileData> PickFile()
        {
            return CrossFilePicker.Current.PickFile();
        }
    }
}
