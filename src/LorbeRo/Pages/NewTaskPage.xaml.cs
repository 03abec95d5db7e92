/*
 * Code-behind for a tabbed page that builds its list's cell template in code and passes UI events
 * to the page model. A text change in the entry raises a property-change notification on the page
 * model. Showing the second tab asks the page model to reset its task photos. Each cell binds
 * StepName, ResizedBytes and IsEmpty, showing a camera placeholder for an empty item and the
 * stored image otherwise.
 */
using Xamarin.Forms;
using LorbeRo.PageModels;

namespace LorbeRo.Pages
{
    public partial class NewTaskPage : TabbedPage
    {
        public NewTaskPage()
        {
            InitializeComponent();
            // Cells of lv come from LoadDataTemplate, which runs once per cell, rather than from a
            // XAML template.
            lv.ItemTemplate = new DataTemplate(LoadDataTemplate);
        }

        /// <summary>
        /// Lets code outside the page reach the XAML-named entry directly.
        /// </summary>
        public Entry GetVsEntry => VsEntry;

        void VsEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // VsErrorVisible reads the entry's text, so it is raised on each change.
            (BindingContext as BasePageModel)?.RaisePropertyChangedPublic("VsErrorVisible");
        }

        /// <summary>
        /// Children.IndexOf is zero-based, so index 1 is the second tab; the reset runs every time
        /// that tab is entered, not only the first time.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // The photo slots follow the parameters chosen on the first tab.
            if (Children.IndexOf(CurrentPage) == 1)
                (BindingContext as NewTaskPageModel)?.ReSetTaskPhotos();
        }

        internal object LoadDataTemplate()
        {
            var stepNameLabel = new Label
            {
                Style = (Style)FindTemplateResource("MyLabelStyle"),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.White,
                BackgroundColor = (Color)FindTemplateResource("Color_Green")
            };
            stepNameLabel.SetBinding(Label.TextProperty, "StepName");

            // The label is start-aligned and only as wide as its text, so the layout uses the same
            // green to fill the rest of the header row.
            var headerLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)FindTemplateResource("Color_Green"),
                Children =
                {
                    stepNameLabel
                }
            };

            var photoImage = new Image
            {
                HeightRequest = 120,
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit
            };
            photoImage.SetBinding(Image.SourceProperty,
                new Binding("ResizedBytes",
                    converter: (IValueConverter)FindTemplateResource("ByteToImageConverter")));
            // IsEmpty drives both images in opposite directions. When it is true, BoolInverter
            // hides the photo and the camera image below shows; when it is false, only the photo
            // shows.
            photoImage.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsEmpty",
                    converter: (IValueConverter)FindTemplateResource("BoolInverter")));

            var cameraImage = new Image
            {
                HeightRequest = 120,
                Source = ImageSource.FromFile("camera.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            cameraImage.SetBinding(VisualElement.IsVisibleProperty, "IsEmpty");

            var imageLayout = new StackLayout
            {
                StyleId = "LImg",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5, 0, 5),
                Children =
                {
                    headerLayout,
                    photoImage,
                    cameraImage
                }
            };

            return new ViewCell()
            {
                View = new ContentView
                {
                    Padding = 0,
                    Content = imageLayout
                }
            };
        }

        /// <summary>
        /// Page-level resources win over application ones with the same key. A key found in neither
        /// dictionary makes the application dictionary's indexer throw.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
