/*
 * Makes a circular image act as a button: a tap plays a short shrink-and-restore animation and
 * then runs the bound Command with CommandParameter. The constructor attaches a tap recognizer to
 * a private animation command, which reads both bindable properties only after the animation ends,
 * so it uses their values at that moment.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LorbeRo.Controls
{
    public class CircleImageWithAnimation : ImageCircle.Forms.Plugin.Abstractions.CircleImage
    {
        #region Properties

        public static readonly BindableProperty CommandProperty = BindableProperty.Create<CircleImageWithAnimation, ICommand>(p => p.Command, null, BindingMode.TwoWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // Skips the store when the same command is assigned again.
                if (Equals(Command, value)) return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create<CircleImageWithAnimation, object>(p => p.CommandParameter, null, BindingMode.TwoWay);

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

        public CircleImageWithAnimation()
        {
            Initialize();
        }

        #endregion

        #region Methods

        public void Initialize()
        {
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = TransitionCommand
            });
        }

        #endregion

        #region Commands

        /// <summary>
        /// Expression-bodied, so each read builds a new Command; Initialize reads it once per call.
        /// </summary>
        private ICommand TransitionCommand => new Command(async () =>
        {
            AnchorX = 0.48;
            AnchorY = 0.48;
            // Shrinks to 80% in 50 ms, holds for 100 ms, then restores in 50 ms, so the command
            // runs about 200 ms after the tap.
            await this.ScaleTo(0.8, 50);
            await Task.Delay(100);
            await this.ScaleTo(1, 50);
            // The null check lets the control be tapped with no command bound.
            Command?.Execute(CommandParameter);
        });

        #endregion
    }
}
