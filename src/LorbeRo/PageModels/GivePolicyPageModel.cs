/*
 * Issues a policy for a contract document that is either found by scanning a PDF417 barcode or
 * picked from a list. ScanCommand opens the scanner through ScanQr, turns the scanned text into a
 * 16-digit number, checks it with ENP.Check and looks up the document by it. SearchCommand and
 * GetLastCommand open list pages, and the picked item comes back through ReverseInit. Either way
 * the document lands in DOC, and GivePolicyCommand sends its ID and clears DOC on success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AggrServ;
using TaltaRex;
using TaltaRex.Models.TaskModels;
using FreshMvvm;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using LorbeRo.Models;
using LorbeRo.Services;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace LorbeRo.PageModels {
	public class GivePolicyPageModel : BaseTaskPageModel {



		DocInfo doc;
		public DocInfo DOC {
			get { return doc; }
			set {
				if (Equals(doc, value))
					return;
				doc = value;
				// HasDoc is derived from DOC, so it is notified here as well.
				RaisePropertyChanged(nameof(HasDoc));
				RaisePropertyChanged(nameof(DOC));
			}
		}
		public bool HasDoc => DOC != null;

		bool settingsShowing;
		public bool SettingsShowing {
			get { return settingsShowing; }
			set {
				if (settingsShowing == value)
					return;
				settingsShowing = value;
				RaisePropertyChanged(nameof(SettingsShowing));
			}
		}

		ZxingScanSettings scanSettings;
		public ZxingScanSettings ScanSettings {
			get { return scanSettings; }
			set {
				if (Equals(scanSettings, value))
					return;
				scanSettings = value;
				RaisePropertyChanged(nameof(ScanSettings));
			}
		}


		ZXingScannerPage scanPage;
		public ZXingScannerPage ScanPage {
			get { return scanPage; }
			set {
				if (Equals(scanPage, value))
					return;
				scanPage = value;
				RaisePropertyChanged(nameof(ScanPage));
			}
		}

		public GivePolicyPageModel(IAisService aisService, IDialogService dialog) {
			this._aisService = aisService;
			this._dialog = dialog;
		}


		public override void Init(object initData) {
			base.Init(initData);

			ScanSettings = new ZxingScanSettings();
			ScanSettings.SetDefaults();
		}


		public async Task ScanQr(MobileBarcodeScanningOptions options = null, string title = "Сканируйте QR код", Action<ZXing.Result> onGetResult = null) {

			var overlay = new ZXingDefaultOverlay();
			overlay.BindingContext = overlay;

			var scanPage = new ZXingScannerPage(options, customOverlay: overlay);

			scanPage.Title = title;
			if (Device.RuntimePlatform == Device.iOS) {
				scanPage.DefaultOverlayTopText = "Телефон должен быть в ландшафтном режиме";
			}

			scanPage.OnScanResult += result => {

				scanPage.IsScanning = false;

				// The scan result may arrive off the UI thread, so the pop runs on the main
				// thread, and the callback runs only after the scanner page is gone.
				Device.BeginInvokeOnMainThread(async () => {
					await CurrentPage.Navigation.PopAsync();
					onGetResult?.Invoke(result);
				});
			};
			ScanPage = scanPage;
			await CurrentPage.Navigation.PushAsync(scanPage);
		}

		public Command SearchCommand => new Command(async () => {
			await CoreMethods.PushPageModel<AgreeSearchPageModel>(true);
		});

		public override void ReverseInit(object returnedData) {
			if (returnedData != null && returnedData is DocInfo) {
				DOC = returnedData as DocInfo;
			}
		}

		public Command GetLastCommand => new Command(async () => {

			List<DocInfo> res = null;
			await _dialog.ShowLoading("Поиск...");
			try {
				// Only a null result leads to the toast below; any list, even an empty one, is
				// pushed to the result page.
				res = await _aisService.GetLastDocs(10);
			}
			catch (Exception ex) {
				await _dialog.ShowError("Ошибка получения последних заявок: " + ex.Message);

				return;
			}
			await _dialog.HideLoading();
			if (res != null) {
				await CoreMethods.PushPageModel<DocSearchResultPageModel>(res);
			}
			else {
				await _dialog.Toast("Ничего не найдено", TimeSpan.FromSeconds(3));
			}
		});

		public Command GivePolicyCommand => new Command(async () => {

			if (!await _dialog.ConfirmAsync("Внимание !", "Выдать полис ?", "Да", "Нет"))
				return;

			await _dialog.ShowLoading("Выдача полиса...");
			try {
				// DOC.ID.Value is read inside the try, so a missing document or ID ends in the
				// error dialog rather than an unhandled exception.
				await _aisService.GivePolicy(DOC.ID.Value);
			}
			catch (Exception ex) {
				Console.WriteLine(ex);
				await _dialog.ShowError(ex.Message);

				return;
			}
			DOC = null;
			await _dialog.ShowSuccess("Полис выдан !");
		});

		public Command ShowSettingsCommand => new Command(async () => {
			SettingsShowing = !SettingsShowing;
		});

		public Command ScanCommand => new Command(async () => {

			MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions() {
				PossibleFormats = new List<ZXing.BarcodeFormat>
				{
					ZXing.BarcodeFormat.PDF_417
				},
				DelayBetweenAnalyzingFrames = ScanSettings.DelayBetweenAnalyzingFrames,
				DelayBetweenContinuousScans = ScanSettings.DelayBetweenContinuousScans,
				InitialDelayBeforeAnalyzingFrames = ScanSettings.InitialDelayBeforeAnalyzingFrames,
				UseNativeScanning = ScanSettings.UseNativeScan,
				AutoRotate = ScanSettings.AutoRotate,
				TryHarder = ScanSettings.TryHarder,
				TryInverted = ScanSettings.TryInverted,

			};

			await ScanQr(options, "Сканируйте полис", async result => {

				var code = result.Text;

				string enp = string.Empty;
				int checkResult = 0;

				try {
					// Characters 3 to 9 of the scanned text carry the number; a shorter text
					// throws here and ends in the decoding error.
					var enpChars = code.Substring(2, 7);
					string hex = "";

					// Each character code becomes at least two hex digits, e.g. code 10 gives 0A
					// and code 255 gives FF, so seven characters normally give 14 hex digits.
					for (int c = 0; c < 7; c++) {
						int charCode = enpChars[c];
						string encode = charCode.ToString("X");
						if (encode.Length == 1) {
							encode = "0" + encode;
						}
						hex += encode;
					}

					long number = 0;
					if (!long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number)) {
						throw new Exception("Ошибка парсинга");
					}
					enp = number.ToString();
					// Converting to decimal drops leading zeros, so 15- or 14-digit results are
					// padded back to 16; any other length is left for ENP.Check to reject.
					if (enp.Length == 15) {
						enp = "0" + enp;
					}
					if (enp.Length == 14) {
						enp = "00" + enp;
					}
					checkResult = ENP.Check(enp);

				}
				catch (Exception ex) {
					await _dialog.ShowError("Ошибка расшифровки");
					App.Dbg(ex.Message, true);
					return;
				}

				if (checkResult == 1) {
					await _dialog.ShowError("Неверная длинна ЕНП");
					return;
				}
				if (checkResult == 2) {
					await _dialog.ShowError("Неверный ЕНП");
					return;
				}

				DocInfo doc = null;

				await _dialog.ShowLoading("Получение инфы по договору...");
				try {
					doc = await _aisService.GetDocByEnp(enp);
				}
				catch (Exception ex) {
					await _dialog.HideLoading();

					Console.WriteLine(ex);
					await _dialog.ShowError(ex.Message);
					return;
				}
				// A document without an ID counts as not found, since GivePolicyCommand needs
				// ID.Value.
				if (doc == null || !doc.ID.HasValue) {
					await _dialog.ShowError($"Договор с ЕНП {enp} не найден");
					return;
				}

				await _dialog.HideLoading();

				Console.WriteLine(doc.ID);
				DOC = doc;

			});


		});

		/// <summary>
		/// Validates a 16-digit number whose last digit is a check digit: it returns 0 on a match,
		/// 1 for a wrong length and 2 for a mismatch.
		/// </summary>
		internal static class ENP {
			internal static int Check(string enp) {
				if (enp.Length != 16) {
					return 1;
				}
				byte[] enpBytes = new byte[16];
				for (int i = 0; i < enp.Length; i++) {
					byte.TryParse(enp[i].ToString(), out enpBytes[i]);
				}
				// Only the first 15 digits are reversed, so index 0 becomes the digit next to the
				// check digit, and index 15 keeps the check digit.
				Array.Reverse(enpBytes, 0, 15);
				int sum = 0;
				for (int i = 0; i < enpBytes.Length - 1; i++) {
					// Digits at even indexes are doubled, with 9 subtracted when the result is
					// over 9, e.g. 7 gives 14 and then 5.
					if (i % 2 == 0) {
						sum += ((enpBytes[i] * 2) > 9 ? (enpBytes[i] * 2) - 9 : (enpBytes[i] * 2));
					}
					else {
						sum += enpBytes[i];
					}
				}
				// Example for sum 23: (23 + 9) / 10 = 3, 3 % 23 = 3, then 3 * 10 - 23 = 7, the
				// distance to the next multiple of 10.
				int checkDigit = (sum + 9) / 10 % sum * 10 - sum;
				if (enpBytes[15] == checkDigit) {
					return 0;
				}
				return 2;
			}
		}
	}

}
