/*
 * Common base for the app's FreshMvvm page models. It gives them bindable Title, Icon and IsBusy
 * properties that raise change notification only when the value actually changes. Connectivity
 * flags are read from the shared Base.Current state, and helpers display images. Each time a page
 * appears, it records its model as Base.Current.CurrentPageModel, so other code can reach
 * whichever page is in front. Images go to a platform IImageViewer when one is registered,
 * otherwise PhotoPageModel is pushed.
 */
using TaltaRex.Models.TaskModels;
using TaltaRex.Services;
using FreshMvvm;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    public class BasePageModel : FreshBasePageModel
    {
        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison, so any difference in characters or case counts as a change
                // and raises PropertyChanged.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                RaisePropertyChanged();
            }
        }

        private string _icon;
        public string Icon
        {
            get => _icon;
            set
            {
                if (string.Equals(_icon, value, StringComparison.Ordinal))
                {
                    return;
                }
                _icon = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Прогресс запросов
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Прогресс запросов
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Нет соединения
        /// </summary>
        public bool IsOffline => Base.Current.IsOffline;

        /// <summary>
        /// есть соединение
        /// </summary>
        public bool IsOnline => !IsOffline;

        /// <summary>
        /// при каждом появлении на переднем плане
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Overwritten on every appearance, so it points at the page most recently brought to
            // the front, including when a page is returned to.
            Base.Current.CurrentPageModel = this;
        }
        
        /// <summary>
        /// Показ миниатюрки документа
        /// </summary>
        public async Task ShowImage(DocPhoto photo)
        {
            // Only the resized bytes are shown, and a photo without them shows nothing.
            if (photo.ResizedBytes == null) { return; }

            await ShowImage(photo.ResizedBytes, photo.tmp_name);
        }


        /// <summary>
        /// Lets code outside the class raise PropertyChanged, for example after changing a bound
        /// object in place.
        /// </summary>
        public void RaisePropertyChangedPublic(string propName)
        {
            RaisePropertyChanged(propName);
        }
        
        public async Task ShowImage(byte[] photoBytes, string captionText = null)
        {
            if (photoBytes == null)
            {

                return;
            }
            

            // The platform viewer receives only the bytes, so the caption is used only by the
            // fallback page.
            if (DependencyService.Get<IImageViewer>() != null)
            {
                DependencyService.Get<IImageViewer>().ShowImage(photoBytes);
            }
            else
            {
                // FreshMvvm passes this tuple of bytes and caption to PhotoPageModel as its init
                // data.
                await CoreMethods.PushPageModel<PhotoPageModel>(new Tuple<byte[], string>(photoBytes, captionText));
            }
        }
        
    }
}
