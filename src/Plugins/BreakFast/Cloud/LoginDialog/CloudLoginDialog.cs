/*
 * Drives a sign-in dialog: the user types an email and password, and a login-button click or a
 * Return key press starts OnClickLoginButton, which calls CloudAuth.SignIn and reports a
 * CloudLoginResult through OnComplete. Start subscribes closeDialog to OnComplete, so both the
 * close button (failure result) and a successful sign-in end the dialog. The isLoginProcessing
 * flag is shared by Update, OnGUI and the sign-in method: it disables the login button and rejects
 * re-entry while a request is pending. updateLoginIndicator switches the button between its label,
 * an in-progress image and a success image.
 */
using System;
using Cysharp.Threading.Tasks;
using Firebase;
using Firebase.Auth;
using static BreakFast.LanguageEnum;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BreakFast.Cloud
{
    public class CloudLoginDialog : MonoBehaviour
    {
        [Header("Bindings")] [SerializeField] private InspectorTextField usernameTextField;

        [SerializeField] private TextMeshProUGUI usernameDummyText;

        [SerializeField] private InspectorTextField passwordTextField;

        [SerializeField] private TextMeshProUGUI passwordDummyText;

        [SerializeField] private TextMeshProUGUI messageText;

        [SerializeField] private Button closeButton;

        [SerializeField] private Button loginButton;

        [SerializeField] private TextMeshProUGUI loginButtonLabel;

        [SerializeField] private Image loginIndicatorImage;

        [SerializeField] private Image loginSucceededImage;

        [SerializeField] private TextMeshProHyperLink signupLink;

        [SerializeField] private TextMeshProHyperLink remindPasswordLink;

        [SerializeField] private Button helpButton;

        private MainController _mainController;
        private string _message = string.Empty;
        private FirebaseUser loginUser;
        /// <summary>
        /// True from the start of a sign-in attempt until its finally block or early return; Update
        /// copies it into loginButton.interactable, which OnGUI reads.
        /// </summary>
        private bool isLoginProcessing;

        /// <summary>
        /// Start subscribes closeDialog here, so any raise also destroys the dialog; Destroy takes
        /// effect at the end of the frame, so the other handlers still run.
        /// </summary>
        public event Action<CloudLoginResult> OnComplete;

        private string Message
        {
            get => _message;
            set
            {
                _message = value;
                // An empty or null message hides the text object instead of leaving a blank line
                // visible.
                messageText.gameObject.SetActive(!string.IsNullOrEmpty(_message));
                messageText.text = value;
            }
        }

        private void closeDialog()
        {
            Destroy(gameObject);
        }

        private void updateLoginIndicator(LoginIndicatorType indicatorType)
        {
            // Exactly one of the three visuals is active for a given indicator type; the other two
            // are hidden.
            loginButtonLabel.gameObject.SetActive(indicatorType is LoginIndicatorType.Label);
            loginIndicatorImage.gameObject.SetActive(indicatorType is LoginIndicatorType.LoggingIn);
            loginSucceededImage.gameObject.SetActive(indicatorType is LoginIndicatorType.Succeeded);
        }

        private void Awake()
        {
            // Clearing through the property hides messageText at startup.
            Message = string.Empty;

            signupLink.TargetURL = CloudConfig.Urls.SignUp;
            remindPasswordLink.TargetURL = CloudConfig.Urls.PasswordReminder;
        }

        private void Start()
        {
            _mainController = GameObject.Find("MainController").GetComponent<MainController>();
            OnComplete += (result) => { closeDialog(); };
            closeButton.onClick.AddListener(OnClickCloseButton);
            // Forget runs the async sign-in without awaiting it, because onClick listeners are
            // synchronous.
            loginButton.onClick.AddListener(() => OnClickLoginButton().Forget());
            helpButton.onClick.AddListener(OnClickHelp);

            updateLoginIndicator(LoginIndicatorType.Label);
        }

        private void Update()
        {
            // The button stays disabled for the whole sign-in attempt, which also turns off the
            // Return shortcut below and in OnGUI.
            loginButton.interactable = !isLoginProcessing;
            if (loginButton.interactable)
            {
                // Userイベント処理
                var username = usernameTextField.Text;
                var password = passwordTextField.Text;
                // Return submits only when both fields pass IsValidString, so the keyboard path
                // never reaches sign-in with empty input.
                if (username.IsValidString() && password.IsValidString() &&
                    Input.GetKeyDown(KeyCode.Return))
                {
                    OnClickLoginButton().Forget();
                }
            }

            // The dummy texts act as placeholders and are shown only while the matching field is
            // empty.
            usernameDummyText.gameObject.SetActive(usernameTextField.Text.Length < 1);
            passwordDummyText.gameObject.SetActive(passwordTextField.Text.Length < 1);
        }

        public void OnClickCloseButton()
        {
            // ログイン失敗
            var result = new CloudLoginResult(false);
            // Raising OnComplete with false also closes the dialog through the handler added in
            // Start.
            OnComplete?.Invoke(result);
        }

        public async UniTaskVoid OnClickLoginButton()
        {
            // Rejects a second start from the button, Update or OnGUI while an attempt is running.
            if (isLoginProcessing)
            {
                Debug.Log("[CloudLoginDialog] Login is Processing...");
                return;
            }

            isLoginProcessing = true;
            updateLoginIndicator(LoginIndicatorType.LoggingIn);
            Message = string.Empty;

            var auth = FirebaseAuth.DefaultInstance;
            var email = usernameTextField.Text;
            var password = passwordTextField.Text;

            // A button click can arrive with empty fields, so validation repeats here; the flag
            // and indicator are reset by hand because this return comes before the try, and the
            // finally block does not run.
            if (!email.IsValidString() || !password.IsValidString())
            {
                Message = LanguageHelper.GetString(SectionType.Cloud, "LoginErrorEmpty");
                isLoginProcessing = false;
                updateLoginIndicator(LoginIndicatorType.Label);
                return;
            }

            try
            {
                loginUser = await CloudAuth.SignIn(email, password);
                Debug.LogFormat("User signed in successfully: {0} ({1})",
                    loginUser.DisplayName, loginUser.UserId);

#pragma warning disable CS0219
                var userId = loginUser.UserId;
#pragma warning restore CS0219

                // ログイン成功
                Debug.Log("[CloudLoginDialog] Login Success User : " + loginUser.DisplayName);
                var result = new CloudLoginResult(true);

                updateLoginIndicator(LoginIndicatorType.Succeeded);
                // The success image stays visible for 1000 ms before OnComplete closes the dialog.
                await UniTask.Delay(1000);

                OnComplete?.Invoke(result);
            }
            catch (Exception ex)
            {
                // Firebase reports sign-in failures as an inner FirebaseException whose ErrorCode
                // is cast to AuthError; any other exception shape gives null, which matches none
                // of the account cases below.
                var authError = (AuthError?)(ex.InnerException as FirebaseException)?.ErrorCode;
                Debug.LogError("[CloudLoginDialog] SignInWithEmailAndPasswordAsync encountered an error: " +
                               authError);

                // Example: AuthError.WrongPassword shows LoginErrorAccount, while a null code or
                // any code not listed here shows LoginErrorNetwork.
                if (authError is AuthError.InvalidEmail or AuthError.WrongPassword or AuthError.UserNotFound)
                {
                    Message = LanguageHelper.GetString(SectionType.Cloud, "LoginErrorAccount");
                }
                else
                {
                    Message = LanguageHelper.GetString(SectionType.Cloud, "LoginErrorNetwork");
                }

                updateLoginIndicator(LoginIndicatorType.Label);
            }
            finally
            {
                // Runs after both success and failure, so the next Update enables the login button
                // again.
                isLoginProcessing = false;
            }
        }

        public void OnClickHelp()
        {
            Application.OpenURL(CloudConfig.Urls.Help);
        }

        private void OnGUI()
        {
            // ログインボタン押下待ち状態かつフォーカスされている場合にEnterキー押下でログイン処理を開始する
            if (!usernameTextField.HasFocus && !passwordTextField.HasFocus)
                return;

            // interactable was last set from isLoginProcessing in Update, so this reads the
            // processing state as of the previous frame.
            if (!loginButton.interactable)
                return;

            var username = usernameTextField.Text;
            var password = passwordTextField.Text;
            if (username.IsValidString() && password.IsValidString() &&
                Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return)
            {
                OnClickLoginButton().Forget();
            }
        }

        private enum LoginIndicatorType
        {
            Label,
            LoggingIn,
            Succeeded
        }
    }
}
