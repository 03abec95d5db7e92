/*
 * Help screen that shows the app version and exports cached data. SendDbCommand first requires
 * Secret/secret.db to exist under the files directory. It then flushes the cache, zips every cache
 * entry in memory, writes a copy to the personal folder and offers the bytes for saving through
 * the file picker.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using TaltaRex;
using TaltaRex.Droid;
using FreshMvvm;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.VersionTracking;
using LorbeRo.Services;
using Xamarin.Forms;

namespace LorbeRo.PageModels {
	public class HelpPageModel : BasePageModel {

		public IAisService _aisService;
		public ICacheService _cache;
		public IDialogService _dialog;

		public HelpPageModel(IAisService aisService, ICacheService cache, IDialogService dialog) {
			_aisService = aisService;
			_cache = cache;
			_dialog = dialog;
		}

		public string CurVersion => CrossVersionTracking.Current.CurrentVersion;

		public string FilesDirPath => GetPath();

		public string GetPath() {
			return VedroFuncs.GetFilesDirPath();
		}



		public Command SendDbCommand => new Command(async () => {


			var path = FilesDirPath;

			// With no files directory, the command returns without any message.
			if (string.IsNullOrEmpty(path))
				return;

			path = Path.Combine(path, "Secret");
			path = Path.Combine(path, "secret.db");

			if (!File.Exists(path)) {
				await _dialog.ShowError("Файл не существует:" + path);
				return;
			}
			_cache.Flush();

			var zipPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "agentDb.zip");

			byte[] dataArray = null;
			using (MemoryStream zipToOpen = new MemoryStream()) {

				using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create)) {

					// Each cache key becomes one entry name holding that key's stored bytes; the
					// checked database file itself is not added.
					var keys = await _cache.GetAllKeys();
					foreach (var key in keys) {

						var val = await _cache.Get(key);
						ZipArchiveEntry entry = archive.CreateEntry(key);

						using (StreamWriter writer = new StreamWriter(entry.Open())) {
							writer.BaseStream.Write(val, 0, val.Length);
						}

					}

				}

				// ToArray runs after the archive is disposed, because the zip's closing directory
				// is written only on disposal.
				dataArray = zipToOpen.ToArray();
				File.WriteAllBytes(zipPath, dataArray);
			}


			var fileData = new FileData() { DataArray = dataArray, FileName = "agentDb.zip" };
			try {
				await CrossFilePicker.Current.SaveFile(fileData);
			}
			catch (System.Exception ex) {
				await _dialog.ShowError("Ошибка сохранения файла: " + path + " \n " + ex.Message);

				return;
			}
		});









	}
}
