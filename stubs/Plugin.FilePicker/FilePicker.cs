// Stands in for Plugin.FilePicker (Xamarin.Plugin.FilePicker): picking asks on the phone's console for a file, saving writes into the phone's Download folder.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Stubs;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();
    }

    public class FilePickerImplementation
    {
        public async Task<FileData> PickFile()
        {
            var path = await TopPage.AskFile("File", "File to pick (empty: cancel)");
            return path == null ? null : new FileData { DataArray = File.ReadAllBytes(path), FileName = Path.GetFileName(path) };
        }

        public Task<bool> SaveFile(FileData fileToSave)
        {
            var path = Path.Combine(Phone.Dir("Download"), fileToSave.FileName);
            File.WriteAllBytes(path, fileToSave.DataArray);
            Phone.Print("File saved: " + path);
            return Task.FromResult(true);
        }

        /// <summary>Puts the file where a viewer app would read it and says so.</summary>
        public void OpenFile(FileData fileToOpen)
        {
            var path = Path.Combine(Phone.Dir("cache"), fileToOpen.FileName);
            File.WriteAllBytes(path, fileToOpen.DataArray);
            Phone.Print("Would open file: " + path);
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public byte[] DataArray { get; set; }
        public string FileName { get; set; }
    }
}
