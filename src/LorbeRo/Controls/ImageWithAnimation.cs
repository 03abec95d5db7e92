/*
 * Gives a plain Image the same tap behaviour as the circular variant: each tap scales the image
 * down and back, then calls the bound Command with CommandParameter.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LorbeRo.Controls
{
    public class ImageWithAnimation : Image
    {
        #region Properties

        public static readonly BindableProperty CommandProperty = BindableProperty.Create<ImageWithAnimation, ICommand>(p => p.Command, null, BindingMode.TwoWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                if (Equals(Command, value)) return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create<ImageWithAnimation, object>(p => p.CommandParameter, null, BindingMode.TwoWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (Equals(CommandParameter, value)) return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        #endregion

        #region Ctor

        public ImageWithAnimation()
        {
            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public and called from the constructor, so each extra call adds one more recognizer and
        /// one more animation-and-command run per tap.
        /// </summary>
        public void Initialize()
        {
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = TransitionCommand
            });
        }

        #endregion

        #region Commands

        private ICommand TransitionCommand => new Command(async () =>
        {
            // Scaling pivots around the anchor; 0.48 on both axes puts the pivot just left of and
            // above the centre.
            AnchorX = 0.48;
            AnchorY = 0.48;
            await this.ScaleTo(0.8, 50);
            await Task.Delay(100);
            await this.ScaleTo(1, 50);
            // Runs only after the restore animation has been awaited, and is skipped when Command
            // is null.
            Command?.Execute(CommandParameter);
        });

        #endregion
    }
}
