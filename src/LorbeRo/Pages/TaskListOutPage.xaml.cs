/*
 * Code-behind for the outgoing-task list page. The floating button is forwarded to the page
 * model's new-task command, and a tapped task is opened through Base.Current. Pull-to-refresh
 * awaits the page model's RefreshTasksOut before hiding the spinner.
 */
using System;
using TaltaRex.Models.TaskModels;
using FreshMvvm;
using LorbeRo.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskListOutPage : ContentPage
    {
        public TaskListOutPage()
        {
            InitializeComponent();
            FloatBtn.Clicked += On_CreateButtonClicked;
            lvOut.ItemTapped +=ItemOutTapped;
        }

        /// <summary>
        /// The null-conditional calls make a click do nothing when the model is not a
        /// TaskListPageModel or has no command.
        /// </summary>
        public void On_CreateButtonClicked(object sender, EventArgs e)
        {
            (this.GetModel() as TaskListPageModel)?.NewTaskCommand?.Execute(null);
        }

        private async void ItemOutTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            // Selection was cleared above so the same row can be tapped again; an item that is not
            // a DocTask becomes null here.
            var item = e.Item as DocTask;

            Base.Current.OpenOutTask(item, false);

        }

        public void StartRefresh()
        {
            // SendRefreshing starts the list's refresh from code, as a pull gesture would.
            lvOut.SendRefreshing();
        }

        async void LvOut_OnRefreshing(object sender, EventArgs e)
        {
            var list = (ListView) sender;
            await (this.GetModel() as TaskListPageModel).RefreshTasksOut();
            // IsRefreshing is reset only after RefreshTasksOut finishes, so the indicator stays
            // visible for the whole reload.
            list.IsRefreshing = false;
        }

        private void RefreshMenuItem_OnClicked(object sender, EventArgs e)
        {
            StartRefresh();
        }
    }
}
