/*
 * Code-behind for the tabbed task list page, which forwards UI events to its TaskListPageModel.
 * The create button runs the model's new-task command. Pull-to-refresh awaits the model's
 * RefreshTasksIn and then stops the spinner, and the refresh menu item starts a refresh on the
 * list in code. Pressing back on a page with no previous model minimizes the app instead of
 * navigating.
 */
using System;
using TaltaRex.Models.TaskModels;
using TaltaRex.Services;
using FreshMvvm;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using LorbeRo.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorbeRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskListPage : TabbedPage
    {
        public TaskListPage()
        {
            InitializeComponent();
        }
        public void On_CreateButtonClicked(object sender, EventArgs e)
        {
            (this.GetModel() as TaskListPageModel)?.NewTaskCommand?.Execute(null);
        }

        protected override bool OnBackButtonPressed()
        {
            var pageModel = (this.GetModel() as TaskListPageModel);
            if (pageModel.PreviousPageModel == null)
            {
                DependencyService.Get<ICloseApplication>()?.minimizeApp();
                // Returning true marks back as handled so the root page stays open, while false
                // below lets the default back navigation proceed.
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public void StartRefresh()
        {
            lv.SendRefreshing();
        }

        private async void LvIn_OnRefreshing(object sender, EventArgs e)
        {
            var list = (ListView) sender;
            await (this.GetModel() as TaskListPageModel).RefreshTasksIn();
            list.IsRefreshing = false;
        }

        private void RefreshMenuItem_OnClicked(object sender, EventArgs e)
        {
            StartRefresh();
        }
    }
}
