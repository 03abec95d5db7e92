using Xamarin.Forms;
using LorbeRo.Converters;
using TaltaRex.Models.TaskModels;

namespace LorbeRo.CustomCells {
    internal class TaskOutItemTemplateSelector : DataTemplateSelector {

        // With the three lines of a row, developer mode shows 14 lines (TaskListPageModel.GetTaskOutItemHeight).
        private static readonly string[] DevFields = {
            "ID", "LastStateLogId", "Direction", "IsReal", "EstimatedEndTime", "OPERATOR_PHONE",
            "PlcParams.PHONE", "PlcParams.VS", "PlcParams.DESCRIPTION", "NOTE", "Messages.Count"
        };

        private readonly DataTemplate taskDataTemplate;
        private readonly DataTemplate devTaskDataTemplate;

        /// <summary>
        /// Both templates are built once and shared by every row.
        /// </summary>
        public TaskOutItemTemplateSelector () {
            taskDataTemplate = new DataTemplate(() => CreateCell(false));
            devTaskDataTemplate = new DataTemplate(() => CreateCell(true));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {

            // Items that are not DocTask, including null, get no template.
            if (!(item is DocTask)) {
                return null;
            }

            // Rows made before developer mode is switched keep their template until the list is
            // filled again.
            if (Base.Current.DevMode) {
                return devTaskDataTemplate;
            }
            return taskDataTemplate;
        }

        /// <summary>
        /// A row: the task's number and date, its state, its operator with the count of unread
        /// messages.
        /// </summary>
        private static ViewCell CreateCell(bool devMode) {
            var date = NewLabel("CREATE_DATE", new DateTimeToStringConverter());
            date.HorizontalOptions = LayoutOptions.EndAndExpand;

            var unread = NewLabel("UnreadedMessagesCount", new IntCountConverter());
            unread.SetBinding(VisualElement.IsVisibleProperty, "UnreadedMessagesCount", converter: new IntCountToBoolConverter());
            unread.HorizontalOptions = LayoutOptions.EndAndExpand;
            unread.TextColor = Color.White;
            unread.BackgroundColor = App.GetColor("Color_Green");

            var number = NewLabel("ID", new IntToStringConverter());
            number.FontAttributes = FontAttributes.Bold;

            var layout = new StackLayout {
                Spacing = 0,
                Padding = new Thickness(5, 2),
                Children = {
                    NewLine(new Label { Text = "Задание №", FontAttributes = FontAttributes.Bold }, number, date),
                    NewLabel("State"),
                    NewLine(NewLabel("OPERATOR_NAME"), unread)
                }
            };

            if (devMode) {
                foreach (var field in DevFields) {
                    layout.Children.Add(NewLabel(field, stringFormat: field + ": {0}"));
                }
            }

            return new ViewCell { View = layout };
        }

        private static Label NewLabel(string path, IValueConverter converter = null, string stringFormat = null) {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path, converter: converter, stringFormat: stringFormat);
            return label;
        }

        private static StackLayout NewLine(params View[] views) {
            var line = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var view in views) {
                line.Children.Add(view);
            }
            return line;
        }
    }
}
