/*
 * Holds a set of document search parameters, runs the search through the injected service and
 * opens a results page. Init builds fresh parameters, and ClearCommand resets them the same way,
 * so Search is replaced with a new instance rather than edited in place. The search command checks
 * IsBusy first, so a second tap while a search runs does nothing. It shows any failure through the
 * dialog service and pushes DocSearchResultPageModel with a non-null result. When a page pushed
 * from here returns data, ReverseInit pops this page too and hands that data on to the page before
 * it.
 */
using System;
using TaltaRex;
using TaltaRex.Models.DocModels;
using TaltaRex.Models.TaskModels;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    public class AgreeSearchPageModel : BasePageModel
    {
        private SearchParams _search;
        public SearchParams Search
        {
            get => _search;
            set
            {
                // Skips notification when the new value equals the current one, so bindings are
                // not refreshed for no change.
                if (Equals(_search, value))
                {
                    return;
                }
                _search = value;
                RaisePropertyChanged();
            }
        }


        readonly IAisService _aisService;
        readonly LorbeRo.Services.IDialogService _dialog;
        
        public AgreeSearchPageModel(IAisService aisService, LorbeRo.Services.IDialogService dialog)
        {
            _aisService = aisService;
            _dialog = dialog;
            
        }
        
        public void CreateParams()
        {
            Search = new SearchParams();
        }

        public override void ReverseInit(object returnedData)
        {
            CoreMethods.PopPageModel(returnedData);
        }
        
        public override  async void Init(object initData)
        { 
            CreateParams();
        }

        
        public Command SearchCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        if (IsBusy)
                        {
                            return;
                        }

                        IsBusy = true;
                        DocSearchResult res = null;
                        try
                        {
                            res = await _aisService.Docs_Find2(Search, 10) ;
                        }
                        catch (Exception e)
                        {
                            // IsBusy is cleared before awaiting the dialog, so the page does not
                            // stay busy while the error is on screen.
                            IsBusy = false;
                            await _dialog.ShowError("Ошибка поиска: " + e.Message);
                            return;
                        }
                        
                        // A null result opens no page, and IsBusy is still cleared below.
                        if (res != null)
                        {
                            App.Dbg(res.Count);
                            IsBusy = false;
                            await CoreMethods.PushPageModel<DocSearchResultPageModel>(res);
                        }

                        IsBusy = false;
                    });
            }
        }
        public Command ClearCommand
        {
            get
            {
                return new Command(
                    () =>
                    {
                        CreateParams();
                    });
            }
        }
        
    }
}
