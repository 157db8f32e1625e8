/*
 * Code-behind for a connection settings panel that tests a login against the configured server and
 * changes the account password there. Both actions read the ConnectionConfig held in DataContext.
 * They build a Refit client for the server's authentication endpoints through GetAuthenticationAPI
 * and report the outcome in a snackbar through ShowMessage. A successful login stores its token in
 * TestToken, and clients built afterwards attach that token, so the password change needs a login
 * done either by the test button or by the change step itself. The old, new and confirm password
 * fields are dependency properties, wiped after a successful change or a cancel.
 */
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using MaterialDesignThemes.Wpf;
using Refit;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace Mitevan.CredentialProvisioning.Client.Controls;

/// <summary>
/// Interaction logic for ConnectionConfigControl.xaml
/// </summary>
public partial class ConnectionConfigControl : UserControl
{

    public ConnectionConfigControl()
    {
        InitializeComponent();
    }
     
    /// <summary>
    /// Holds the token from the last successful Authenticate call. Nothing here clears it, so one
    /// test login lets later password changes skip logging in again.
    /// </summary>
    public static readonly DependencyProperty TestTokenProperty = DependencyProperty.Register("TestToken", typeof(string), typeof(ConnectionConfigControl), new PropertyMetadata(null));
    [Bindable(true)]
    public string TestToken
    {
        get => (string)GetValue(TestTokenProperty);
        set => SetValue(TestTokenProperty, value);
    }
    
    /// <summary>
    /// Old password typed by the user; when left empty, the confirm handler fills it from the
    /// stored connection password.
    /// </summary>
    public static readonly DependencyProperty OldPasswordProperty = DependencyProperty.Register("OldPassword", typeof(string), typeof(ConnectionConfigControl), new PropertyMetadata(null));
    [Bindable(true)]
    public string OldPassword
    {
        get => (string)GetValue(OldPasswordProperty);
        set => SetValue(OldPasswordProperty, value);
    }
    
    public static readonly DependencyProperty NewPasswordProperty = DependencyProperty.Register("NewPassword", typeof(string), typeof(ConnectionConfigControl), new PropertyMetadata(null));
    [Bindable(true)]
    public string NewPassword
    {
        get => (string)GetValue(NewPasswordProperty);
        set => SetValue(NewPasswordProperty, value);
    }

    /// <summary>
    /// Must equal NewPassword exactly, by ordinal string comparison, before a change is sent.
    /// </summary>
    public static readonly DependencyProperty NewPasswordConfirmProperty = DependencyProperty.Register("NewPasswordConfirm", typeof(string), typeof(ConnectionConfigControl), new PropertyMetadata(null));
    [Bindable(true)]
    public string NewPasswordConfirm
    {
        get => (string)GetValue(NewPasswordConfirmProperty);
        set => SetValue(NewPasswordConfirmProperty, value);
    } 
    
    /// <summary>
    /// Set to true by the change-password button and back to false by CleanChangePassword.
    /// </summary>
    public static readonly DependencyProperty ShowChangePasswordProperty = DependencyProperty.Register("ShowChangePassword", typeof(bool), typeof(ConnectionConfigControl), new PropertyMetadata(false));
    [Bindable(true)]
    public bool ShowChangePassword
    {
        get => (bool)GetValue(ShowChangePasswordProperty);
        set => SetValue(ShowChangePasswordProperty, value);
    }

    /// <summary>
    /// Builds a fresh client on each call, rooted at the server address plus "/api", so an Address
    /// of X gives X/api. The message handler comes from WorkerFactory using the address, SSL and
    /// proxy settings. The authorization getter is attached only if a token already exists when the
    /// client is built, so the client made inside Authenticate before any login sends no token.
    /// </summary>
    protected IAuthenticationAPI GetAuthenticationAPI()
    {
        var model = DataContext as ConnectionConfig;
        if (model != null)
        {
            string url = $"{model.LCPServer.Address}/api";
            var settings = new RefitSettings()
            {
                HttpMessageHandlerFactory = () => { return WorkerFactory.CreateHttpMessageHandler(model.LCPServer.Address, model.LCPServer.Ssl, model.LCPServer.Proxy); }
            };
            if (!string.IsNullOrEmpty(TestToken))
            {
                // The lambda reads the TestToken property each time a request goes out, not once
                // when the client is built.
                settings.AuthorizationHeaderValueGetter = (message, cancel) => { return new ValueTask<string>(TestToken); };
            }
            return RestService.For<IAuthenticationAPI>(url, settings);
        }
        // Reached when no ConnectionConfig is bound; the click handlers check for one first and do
        // nothing without it.
        throw new InvalidOperationException("DataContext is not a ConnectionConfig");
    }

    /// <summary>
    /// Logs in with the given credentials and keeps the returned token in TestToken. Any failure
    /// propagates to the caller, which turns it into a snackbar message, and TestToken is then left
    /// unchanged.
    /// </summary>
    async Task Authenticate(string username, string password)
    {
        var authAPI = GetAuthenticationAPI();
        AuthenticationToken authToken = await authAPI.Authenticate(new AuthenticateWithUserPwdRequest() { UserName = username, Password = password });
        TestToken = authToken.TokenValue;
    }

    private async void btnTest_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as ConnectionConfig;
        if (model != null)
        {
            try
            {
                // Uses the stored credentials, not the old-password field; success also stores the
                // token that the password change reuses.
                await Authenticate(model.LCPServer.Username, model.LCPServer.Password);
                ShowMessage(Properties.Resources.TestSucceeded);
            }
            catch (Exception ex)
            {
                ShowMessage(Properties.Resources.TestFailed, ex);
            }
        }
    }
    private async void btnChangePassword_Click(object sender, RoutedEventArgs e)
    {
        ShowChangePassword = true;
    }

    private async void btnConfirmChangePassword_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as ConnectionConfig;
        if (model != null)
        {
            // An empty old-password field falls back to the stored connection password, so a user
            // whose password is saved only has to type the new one.
            if (string.IsNullOrEmpty(OldPassword))
            {
                OldPassword = model.LCPServer.Password;
            }
            // Authenticates only when no token exists yet; a token from an earlier test is reused.
            // A failed login here is shown in the snackbar and stops the change.
            if (string.IsNullOrEmpty(TestToken) && !string.IsNullOrEmpty(OldPassword))
            {
                // authenticate to get token
                try
                {
                    // On success TestToken is set, which lets the check below pass.
                    await Authenticate(model.LCPServer.Username, OldPassword);
                }
                catch (Exception ex)
                {
                    ShowMessage(Properties.Resources.ChangePasswordFailed, ex);
                    return;
                }
            }
            // All four conditions must hold. If the new password is empty or the confirmation
            // differs, the method returns with no message and leaves the fields as typed.
            if (!string.IsNullOrEmpty(TestToken) && !string.IsNullOrEmpty(OldPassword) && !string.IsNullOrEmpty(NewPassword) && NewPassword == NewPasswordConfirm)
            {
                try
                {
                    // change password
                    var authAPI = GetAuthenticationAPI();
                    // The client is built after the token exists, so this request carries it.
                    await authAPI.ChangePassword(OldPassword, NewPassword);
                    // update settings with new password for subsequent calls
                    if (!string.IsNullOrEmpty(model.LCPServer.Password))
                    {
                        // Only a stored password is replaced; when none was saved, the
                        // configuration stays without one.
                        model.LCPServer.Password = NewPassword;
                    }
                    // clean change password box
                    CleanChangePassword();
                    ShowMessage(Properties.Resources.ChangePasswordSucceeded);
                }
                catch (Exception ex)
                {
                    ShowMessage(Properties.Resources.ChangePasswordFailed, ex);
                }
            }
        }
    }

    private void btnCancelChangePassword_Click(object sender, RoutedEventArgs e)
    {
        CleanChangePassword();
    }
    /// <summary>
    /// Resets the three password fields to empty strings rather than null and hides the change
    /// section; TestToken is kept.
    /// </summary>
    private void CleanChangePassword()
    {
        OldPassword = string.Empty;
        NewPassword = string.Empty;
        NewPasswordConfirm = string.Empty;
        ShowChangePassword = false;
    }

    /// <summary>
    /// Appends the exception text after the resource text, as "&lt;resource text&gt;: &lt;exception
    /// message&gt;", and uses the exception text alone when the resource string is null. The icon
    /// is passed as the action content with an empty handler. The message is not promoted, is never
    /// merged as a duplicate, and stays for five seconds. Nothing is shown if the snackbar has no
    /// message queue.
    /// </summary>
    private void ShowMessage(string? message, Exception? ex = null)
    {
        if (ex != null)
            message = message == null ? ex.Message : $"{message}: {ex.Message}";
        snackbar.MessageQueue?.Enqueue(message, new PackIcon() 
            { 
                Kind = PackIconKind.Information 
            }, p => { } , null, false, true, TimeSpan.FromSeconds(5));
    }
}
