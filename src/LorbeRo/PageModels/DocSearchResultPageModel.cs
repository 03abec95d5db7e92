/*
 * Shows a list of found documents and decides what a tap on one does. Init stores the result
 * passed on navigation and hooks the tap handler to the page's list. A tap either hands the
 * document back toward the policy-issuing page, or, after a confirmation, creates a task from the
 * document and opens its details.
 */
using System;
using TaltaRex.Models.DocModels;
using FreshMvvm;
using Xamarin.Forms;
using TaltaRex;
using TaltaRex.Models.TaskModels;

namespace LorbeRo.PageModels {
	// Результат поиска документа
	public class DocSearchResultPageModel : BasePageModel {
		readonly IAisService _aisService;
		readonly Services.IDialogService _dialog;

		public DocSearchResultPageModel(IAisService aisService, Services.IDialogService dialog) {
			_aisService = aisService;
			_dialog = dialog;
		}
		DocSearchResult result;
		public DocSearchResult Result {
			get { return result; }
			set {
				if (Equals(result, value))
					return;
				result = value;
				RaisePropertyChanged(nameof(Result));
			}
		}


		public override void Init(object initData) {
			Result = initData as DocSearchResult;

			// The page must contain a ListView named lv, or FindByName returns null and this line
			// throws.
			CurrentPage.FindByName<ListView>("lv").ItemTapped += ItemTapped;


		}

		/// <summary>
		/// Looks at most two levels back in the navigation chain for GivePolicyPageModel.
		/// </summary>
		bool IsFromGivePolicy() {
			if (PreviousPageModel != null && PreviousPageModel.GetType() == typeof(GivePolicyPageModel))
				return true;
			if (PreviousPageModel != null && PreviousPageModel.PreviousPageModel != null && PreviousPageModel.PreviousPageModel.GetType() == typeof(GivePolicyPageModel))
				return true;

			return false;
		}

		async void ItemTapped(object sender, ItemTappedEventArgs e) {
			((ListView)sender).SelectedItem = null; // cancel selection

			var doc = e.Item as DocInfo;

			if (IsFromGivePolicy()) {
				// PopPageModel passes doc to the previous page model's ReverseInit, which in
				// GivePolicyPageModel sets DOC.
				await CoreMethods.PopPageModel(doc);
				return;
			}

			// если из главного поиска, то открываем свежую заявку
			var ans = await _dialog.ConfirmAsync("Внимание !", "Запустить фотографирование ?", "Да", "Нет");
			if (!ans)
				return;

			var task = await _aisService.AddTaskByDoc(doc);
			await CoreMethods.PushPageModel<TaskDetailPageModel>(task);

		}

	}
}
