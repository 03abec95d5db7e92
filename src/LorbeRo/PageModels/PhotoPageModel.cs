/*
 * Holds an image and its caption for a photo page. Init unpacks a tuple of bytes and text passed
 * on navigation. Each property raises a change notification only when its value changes, so bound
 * views refresh once per change.
 */
using System;
using FreshMvvm;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class PhotoPageModel : BasePageModel
    {
        private byte[] _bytes;

        public byte[] Bytes
        {
            get => _bytes;
            set
            {
                // Equals on arrays compares references, so a new array with identical content
                // still counts as a change and notifies.
                if (Equals(Bytes, value))
                    return;
                _bytes = value;
                RaisePropertyChanged();
            }
        }

        private WebViewSource _source;

        public WebViewSource Source
        {
            get => _source;
            set
            {
                if (Equals(_source, value))
                    return;
                _source = value;
                RaisePropertyChanged();
            }
        }

        private string _text;

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;
                _text = value;
                RaisePropertyChanged();
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            var t = initData as Tuple<byte[], string>;
            Bytes = t.Item1;
            Text = t.Item2;
            // A null or empty caption is replaced with a fixed default, so the page title is never
            // blank.
            if (string.IsNullOrEmpty(Text))
                Text = "Изображение";
        }
    }
}
