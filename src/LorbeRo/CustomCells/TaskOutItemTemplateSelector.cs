/*
 * Builds the one row template of the outgoing task list: every DocTask item gets the same cell,
 * made in code from labels bound to the task's properties. The developer lines bind to the DevMode
 * of the enclosing TaskListPageModel, found through an ancestor's binding context. When their
 * visibility changes, the cell is forced to measure itself again.
 */
using Xamarin.Forms;
using LorbeRo.Converters;
using LorbeRo.PageModels;
using TaltaRex.Models.TaskModels;

namespace LorbeRo.CustomCells {
    internal class TaskOutItemTemplateSelector : DataTemplateSelector {

        // With the three lines of a row, developer mode shows 14 lines (TaskListPageModel.GetTaskOutItemHeight).
        private static readonly string[] DevFields = {
            "ID", "LastStateLogId", "Direction", "IsReal", "EstimatedEndTime", "OPERATOR_PHONE",
            "PlcParams.PHONE", "PlcParams.VS", "PlcParams.DESCRIPTION", "NOTE", "Messages.Count"
        };

        /// <summary>
        /// One template for all tasks, made once and shared by every row.
        /// </summary>
        private readonly DataTemplate taskDataTemplate = new DataTemplate(CreateCell);

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {

            // Items that are not DocTask, including null, get no template.
            if (!(item is DocTask)) {
                return null;
            }
            return taskDataTemplate;
        }

        /// <summary>
        /// A row: the task's number and date, its state, its operator with the count of unread
        /// messages; the developer lines show while the list's DevMode is on, and the row grows and
        /// shrinks with them.
        /// </summary>
        private static ViewCell CreateCell() {
            var date = NewLabel("CREATE_DATE", new DateTimeToStringConverter());
            date.HorizontalOptions = LayoutOptions.EndAndExpand;

            var unread = NewLabel("UnreadedMessagesCount", new IntCountConverter());
            // With a zero count the badge hides itself, so no empty green box is left beside the
            // operator's name.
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

            var devLines = new StackLayout { Spacing = 0 };
            foreach (var field in DevFields) {
                // Each line shows its path and then the value, so a task with ID 42 shows "ID:
                // 42".
                devLines.Children.Add(NewLabel(field, stringFormat: field + ": {0}"));
            }
            // FindAncestorBindingContext climbs to the first ancestor whose binding context is a
            // TaskListPageModel, so the lines follow the list's flag rather than a property of the
            // task.
            devLines.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TaskListPageModel.DevMode),
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TaskListPageModel))));
            layout.Children.Add(devLines);

            var cell = new ViewCell { View = layout };
            // Without ForceUpdateSize the cell keeps its earlier height, so the row would not grow
            // or shrink when the developer lines show or hide.
            devLines.PropertyChanged += (sender, e) => {
                if (e.PropertyName == nameof(VisualElement.IsVisible)) {
                    cell.ForceUpdateSize();
                }
            };
            return cell;
        }

        /// <summary>
        /// Binds Text to the path on the row's DocTask; the converter and the format are optional.
        /// </summary>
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
