/*
 * Page model for a chat screen: it holds the current Chat and the outgoing message text as
 * bindable properties, and keeps three services passed in by the constructor.
 */
using System;
using TaltaRex;
using FreshMvvm;
using Plugin.Settings;
using LorbeRo.Services;
using Xamarin.Forms;
using LorbeRo.Models.ChatModels;
using AggrServ;


namespace LorbeRo.PageModels {
	// Работа с чатом
	public class ChatPageModel : BasePageModel {
		readonly IAisService _aisService;
		readonly ICacheService _cache;
		readonly IDialogService _dialog;

		public ChatPageModel(IAisService aisService, ICacheService cache, IDialogService dialog) {
			_aisService = aisService;
			_cache = cache;
			_dialog = dialog;
		}

		Chat chat;
		public Chat Chat {
			get { return chat; }
			set {
				// Both setters return early on an equal value, so the view is notified only when
				// the value really changes.
				if (Equals(chat, value))
					return;
				chat = value;
				RaisePropertyChanged(nameof(Chat));
			}
		}

		string outGoingText;
		public string OutGoingText {
			get { return outGoingText; }
			set {
				if (string.Equals(outGoingText, value))
					return;
				outGoingText = value;
				RaisePropertyChanged(nameof(OutGoingText));
			}
		}



	}
}
