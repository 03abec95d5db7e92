/*
 * Drives the login screen: it checks camera and location permissions, then signs the user in
 * through IAisService, either with a saved token or with a base64 MD5 hash of the typed password.
 * On success it stores the credentials in Settings and swaps the application's main page for
 * RootPage. DoLoginEx is the path bound to LoginCommand and to automatic sign-in when the view
 * appears with a saved user name and token; it may ask for a numeric confirmation code and repeat
 * the service call with it. DoLogin is a separate flow that keeps the hash in a field and checks
 * the confirmation code on the device. The offline command skips the server once the camera is
 * granted, setting Base.Current.IsOffline, which both login methods set back to false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LorbeRo.Pages;
using LorbeRo.Services;
using Xamarin.Forms;
using TaltaRex;
using TaltaRex.Droid;
using Plugin.Permissions.Abstractions;

namespace LorbeRo.PageModels
{
    public class LoginPageModel : BasePageModel
    {
        #region Fields

        /// <summary>
        /// Last response from the service's login call; both login flows read sendInfo and
        /// receiveInfo from it right after assigning it.
        /// </summary>
        private TaltaRex.Models.Login _login;
        private readonly IAisService _aisService;
        private readonly IDialogService _dialog;
        private readonly ICacheService _cache;
        private string _userName;
        private string _password;
        /// <summary>
        /// Base64 MD5 hash of the password that DoLogin keeps between calls; while it is set,
        /// DoLogin sends it without hashing Password again, and a refused login sets it back to
        /// null.
        /// </summary>
        private string pass;
        private bool _showPassword;

        #endregion

        public TaltaRex.Models.Login Login
        {
            get => this._login;
            set
            {
                // Equal values return early, so bindings are notified only on a real change.
                if (Equals(this._login, value)) return;
                this._login = value;
                this.RaisePropertyChanged(nameof(Login));
            }
        }

        #region Constructor
        public LoginPageModel(IAisService aisService, IDialogService dialog, ICacheService cache)
        {
            _aisService = aisService;
            _dialog = dialog;
            _cache = cache;
        }

        #endregion

        public string UserName
        {
            get => _userName;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a change
                // and raises the notification.
                if (string.Equals(_userName, value, StringComparison.Ordinal)) return;
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal)) return;
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public bool ShowPassword
        {
            get => _showPassword;
            set
            {
                if (_showPassword == value) return;
                _showPassword = value;
                RaisePropertyChanged(nameof(ShowPassword));
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Automatic sign-in runs only when both a saved user name and a saved token exist;
            // otherwise the page waits for the user.
            if (string.IsNullOrEmpty(Settings.UserName) || string.IsNullOrEmpty(Settings.Token))
            {
                return;
            }

            // The saved name is copied into UserName first because DoLoginEx compares UserName
            // with Settings.UserName and keeps the token only when they match.
            UserName = Settings.UserName;
            await DoLoginEx();
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            await _cache.Init();
        }

        #region Commands

        public Command LoginCommand => new Command(async () => await this.DoLoginEx());
        public Command StartOfflineCommand => new Command(async () =>
        {
            // offline user
            var res = await VedroFuncs.AskPermission(Permission.Camera,
                                                "Приложению нужен доступ к Камере, чтобы делать фотографии объектов ! Если вы не дадите доступ - дальнейшая работа будет невозможна ! Спрашиваю последний раз..");
            // The camera permission is requested at most twice before giving up.
            if (!res)
            {
                res = await VedroFuncs.AskPermission(Permission.Camera,
                                                "Приложению нужен доступ к Камере, чтобы делать фотографии объектов ! Если вы не дадите доступ - дальнейшая работа будет невозможна ! Спрашиваю последний раз..");
            }

            if (!res)
            {
                await _dialog.ShowError("Дальнейшее продолжение невозможно ! Приложению нужен доступ к Камере !");
                return;
            }

            // The offline flag is set only after the camera is granted; DoLoginEx and DoLogin set
            // it back to false.
            Base.Current.IsOffline = true;
            this.InitRootPage();
        });

        #endregion

        public Command OnLogoTapped => new Command(() =>
        {
        });

        public Command TestRaiseExceptionCommand => new Command(async () =>
        {
            System.Text.Encoding.GetEncoding(100500);
        });

        /// <summary>
        /// Returns true only when the camera is granted and, on a physical device, location is
        /// granted too; the camera is asked at most twice, and a final refusal shows an error
        /// before returning false.
        /// </summary>
        public async Task<bool> CheckPermissions()
        {
            App.Dbg("# Do permission camera");
            var res = await Funcs.AskPermission(Permission.Camera,
                                                "Приложению нужен доступ к Камере, чтобы делать фотографии объектов ! Если вы не дадите доступ - дальнейшая работа будет невозможна ! Спрашиваю последний раз..");
            App.Dbg($"res = {res}");
            if (!res)
            {
                res = await Funcs.AskPermission(Permission.Camera,
                                                "Приложению нужен доступ к Камере, чтобы делать фотографии объектов ! Если вы не дадите доступ - дальнейшая работа будет невозможна ! Спрашиваю последний раз..");
            }

            if (!res)
            {
                var perm = "Дальнейшее продолжение невозможно !\nПриложению нужен доступ к Камере !";
                if (Device.RuntimePlatform == Device.iOS)
                    perm += "\nВключите доступ к камере в Настройках";
                await _dialog.ShowError(perm);
                return res;
            }

            // Location is requested only when Addins.DeviceHelper.IsDevice() is true; otherwise
            // the camera result alone is returned.
            if (Addins.DeviceHelper.IsDevice())
            {
                App.Dbg("# Do permission location");
                res = await Funcs.AskPermission(Permission.Location,
                                                "Приложению нужны разрешения на получение местоположения !", false);
                App.Dbg($"res = {res}");
            }

            return res;
        }

        /// <summary>
        /// IsBusy is set through Device.BeginInvokeOnMainThread, so these helpers can be called
        /// after an await that may have resumed off the UI thread.
        /// </summary>
        public void BusyTrue() => Device.BeginInvokeOnMainThread(() => IsBusy = true);
        public void BusyFalse() => Device.BeginInvokeOnMainThread(() => IsBusy = false);

        #region Test method simplest ssl connection

        /// <summary>
        /// Opens a TCP connection, wraps it in an SslStream checked by CertificateValidation and
        /// authenticates as a client with TLS 1.2; a failed handshake is written to the console and
        /// rethrown.
        /// </summary>
        public async Task TestSsl()
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Ssl3;
            var serverCertificateName = "server.example";
            int port = 11115;

            System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
            client.Connect(serverCertificateName, port);

            System.Net.Security.SslStream sslStream = new System.Net.Security.SslStream(
                client.GetStream(), false,
                new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidation),
                null
            );

            try
            {
                sslStream.AuthenticateAsClient(serverCertificateName, null,
                                               System.Security.Authentication.SslProtocols.Tls12, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            Console.WriteLine("connected");
        }

        /// <summary>
        /// Writes the certificate, chain and reported policy errors to the console, and accepts the
        /// certificate only when SslPolicyErrors is None.
        /// </summary>
        private static bool CertificateValidation(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                                  System.Security.Cryptography.X509Certificates.X509Chain chain,
                                                  System.Net.Security.SslPolicyErrors certificateErrors)
        {
            Console.WriteLine("CertificateValidation");
            Console.WriteLine(certificate.ToString(true));
            Console.WriteLine("Chain");
            Console.WriteLine(chain);
            Console.WriteLine("\tError(s)");
            Console.WriteLine(certificateErrors);
            Console.WriteLine();
            return certificateErrors == System.Net.Security.SslPolicyErrors.None;
        }

        #endregion

        /// <summary>
        /// Signs in with the saved token when it still belongs to the typed user, otherwise with
        /// the base64 MD5 hash of Password, then handles an optional confirmation code and the
        /// server's verdict.
        /// </summary>
        public async Task DoLoginEx()
        {
            // Any password saved by DoLogin is erased, so this flow leaves only the user name and
            // token in Settings.
            if (!string.IsNullOrEmpty(Settings.PassWord))
            {
                Settings.PassWord = string.Empty;
            }

            Base.Current.IsOffline = false;

            // Permissions are checked before any input validation; a refusal ends the attempt with
            // IsBusy untouched.
            if (!await CheckPermissions())
            {
                return;
            }

            if (string.IsNullOrEmpty(UserName))
            {
                await _dialog.ShowError("Введите имя пользователя");
                return;
            }

            // The token belongs to the saved user, so it is dropped when no user is saved or the
            // typed name differs; the typed name is trimmed and compared ignoring case, so saved
            // "ivanov" and typed " Ivanov " keep the token, while typed "petrov" clears it and a
            // password becomes required.
            if (string.IsNullOrEmpty(Settings.UserName.Trim()) ||
                !Settings.UserName.Equals(UserName.Trim(), StringComparison.InvariantCultureIgnoreCase))
            {
                Settings.Token = string.Empty;
            }

            var token = Settings.Token;

            var pass64 = string.Empty;
            // With a token the password is not needed and pass64 stays empty; without one the
            // typed password is required and only its hash is sent.
            if (string.IsNullOrEmpty(token))
            {
                if (string.IsNullOrEmpty(Password))
                {
                    await _dialog.ShowError("Введите пароль");
                    return;
                }

                pass64 = Funcs.GetB64Md5(Password);
            }


            Device.BeginInvokeOnMainThread(() => IsBusy = true);

            try
            {
                // A failed call clears the busy state and shows the exception message; Login keeps
                // its previous value in that case.
                Login = await _aisService.DoLoginEx(UserName, pass64, null, token);
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
                await _dialog.ShowError("Ошибка авторизации: " + e.Message);
                return;
            }

            // When the server asks for confirmation, its ERRMSG becomes the prompt text for a
            // numeric code; cancelling or leaving it empty ends the attempt, otherwise the call is
            // repeated with the code, the same hash and token, and its response replaces Login.
            if (Login.receiveInfo.IsConfirmation())
            {
                var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(Login.receiveInfo.ERRMSG, "Внимание", "Подтвердить", "Отмена", "Код подтверждения", Acr.UserDialogs.InputType.Number);
                if (!result.Ok)
                {
                    this.BusyFalse();
                    return;
                }

                if (string.IsNullOrEmpty(result.Value))
                {
                    this.BusyFalse();
                    await _dialog.ShowError("Вы не ввели код подтверждения !");
                    return;
                }

                var confirmCode = result.Value;

                this.BusyTrue();

                try
                {
                    Login = await _aisService.DoLoginEx(UserName, pass64, confirmCode, token);
                }
                catch (Exception e)
                {
                    Device.BeginInvokeOnMainThread(() => IsBusy = false);
                    await _dialog.ShowError("Ошибка авторизации: " + e.Message);
                    return;
                }

            }

            // The login event is tracked for every response that reaches this point, successful or
            // not; LOGID and LOGERROR may be null and are then passed as null values.
            _aisService.TrackEvent("login", new System.Collections.Generic.Dictionary<string, string>
                                                                {
                                                                    {"UserName", Login.sendInfo.User},
                                                                    {"LogId", Login.receiveInfo.LOGID?.ToString()},
                                                                    {"LogError", Login.receiveInfo.LOGERROR?.ToString()}
                                                                });

            // On success the typed user name and the new token are saved, so the next appearance
            // of the view can sign in automatically without a password.
            if (Login.receiveInfo.IsOk())
            {
                Settings.UserName = UserName;
                Settings.Token = Login.receiveInfo.Token;

                // The client record from the response's user is handed to the service as agent
                // info before the root page is shown.
                TaltaRex.Models.CLN_CLIENTS clnClient = Login.receiveInfo.USER.CLN;

                _aisService.SetAgentInfo(clnClient);

                this.BusyFalse();
                // The main page is replaced before push registration and the crash report upload,
                // so the user reaches the root page without waiting for them.
                InitRootPage();

                // Push registration runs only when a platform implementation of
                // IRegisterForPushService is registered; the null-conditional call skips it
                // otherwise.
                DependencyService.Get<IRegisterForPushService>()?.Register();

                // The last crash report goes with the new session; a failed send loses it, and the login stands.
                try
                {
                    await _aisService.SendLastCrashReport();
                }
                catch (Exception e)
                {
                    App.Dbg("SendLastCrashReport: " + e.Message);
                }
                return;
            }
            // A refused saved token is dropped, so the next try logs in with the password.
            Settings.Token = string.Empty;
            this.BusyFalse();
            await _dialog.ShowError("Ошибка авторизации:\n" + Login.receiveInfo.ERRMSG);
        }

        /// <summary>
        /// Password-only flow: hashes Password once into pass, sends it with doConfirm, and checks
        /// any confirmation code returned by the server on the device.
        /// </summary>
        public async Task DoLogin(bool doConfirm)
        {
            Base.Current.IsOffline = false;

            if (!await CheckPermissions())
            {
                return;
            }

            if (string.IsNullOrEmpty(this.UserName))
            {
                await _dialog.ShowError("Введите имя пользователя");
                return;
            }

            if (string.IsNullOrEmpty(this.pass))
            {
                if (String.IsNullOrEmpty(Password))
                {
                    await _dialog.ShowError("Введите пароль");
                    return;
                }

                // Once hashed, pass is reused by later calls; for example, typing "abc" stores its
                // hash in pass, Password is then overwritten with that hash, and a second call
                // skips this branch and sends the same hash.
                this.pass = Funcs.GetB64Md5(Password);
            }

            this.Password = this.pass;

            Device.BeginInvokeOnMainThread(() => IsBusy = true);

            try
            {
                Login = await _aisService.DoLogin(UserName, pass, doConfirm);
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
                await _dialog.ShowError("Ошибка авторизации: " + e.Message);
                return;
            }

            _aisService.TrackEvent("login", new System.Collections.Generic.Dictionary<string, string>
                                                                {
                                                                    {"UserName", Login.sendInfo.User},
                                                                    {"LogId", Login.receiveInfo.LOGID?.ToString()},
                                                                    {"LogError", Login.receiveInfo.LOGERROR?.ToString()}
                                                                });

            if (Login.receiveInfo.IsOk())
            {
                // A non-empty CONFIRM_CODE in the response means the user must type a code, which
                // is compared with that value on the device, ignoring case; cancel, empty input or
                // a mismatch clears the busy state and stops before anything is saved.
                if (!string.IsNullOrEmpty(Login.receiveInfo.CONFIRM_CODE))
                {
                    var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(
                        "Введите код, отправленный вам по СМС", "Внимание", "Подтвердить", "Отмена", "код подтверждения",
                        Acr.UserDialogs.InputType.Number);

                    if (!result.Ok)
                    {
                        Device.BeginInvokeOnMainThread(() => IsBusy = false);
                        return;
                    }

                    if (string.IsNullOrEmpty(result.Value))
                    {
                        Device.BeginInvokeOnMainThread(() => IsBusy = false);
                        await _dialog.ShowError("Вы не ввели код подтверждения !");
                        return;
                    }

                    if (!string.Equals(result.Value, Login.receiveInfo.CONFIRM_CODE,
                                       StringComparison.InvariantCultureIgnoreCase))
                    {
                        Device.BeginInvokeOnMainThread(() => IsBusy = false);
                        await _dialog.ShowError("Вы ввели неверный код подтверждения !");
                        return;
                    }
                }

                // This flow saves the password hash in Settings, while DoLoginEx erases it and
                // keeps a token instead.
                Settings.UserName = UserName;
                Settings.PassWord = pass;

                TaltaRex.Models.CLN_CLIENTS clnClient = null;
                // Reading USER.CLN is guarded so a response without a user ends the attempt with
                // an error message instead of an unhandled exception.
                try
                {
                    clnClient = Login.receiveInfo.USER.CLN;
                }
                catch (Exception e)
                {
                    Device.BeginInvokeOnMainThread(() => IsBusy = false);
                    await _dialog.ShowError("Ошибка: " + e.Message);
                    return;
                }

                _aisService.SetAgentInfo(clnClient);

                Device.BeginInvokeOnMainThread(() => IsBusy = false);
                InitRootPage();

                DependencyService.Get<IRegisterForPushService>()?.Register();
                return;
            }

            // A refused login clears the typed password, the saved user name and password, and the
            // cached hash, so the next attempt hashes newly typed input.
            IsBusy = false;
            await _dialog.ShowError("Ошибка авторизации:\n" + Login.receiveInfo.ERRMSG);
            Password = string.Empty;
            Settings.UserName = null;
            Settings.PassWord = null;
            pass = null;
        }

        /// <summary>
        /// Replaces the application's main page with a new RootPage rather than pushing it, which
        /// is how both login flows and offline mode leave this screen.
        /// </summary>
        public void InitRootPage()
        {
            Application.Current.MainPage = new RootPage();
        }
    }
}
