/*
 * Turns a failed license result into text for the user. The result's error code selects a resource
 * key and an English fallback text. The key is then looked up in the running WPF application's
 * resources, so whichever language dictionary is merged there supplies the wording. The fallback
 * covers a missing key or a missing application.
 */
namespace ZalnoNia.Licensing;

/// <summary>
/// Maps server error codes to localized user-facing messages.
/// </summary>
public static class FvcLicenseErrors
{
    public static string ToUserMessage(FvcApiResult result)
    {
        string key;
        string defaultMessage;

        // Codes are matched exactly and case-sensitively; any other code, including null, falls
        // through to the generic message.
        switch (result.ErrorCode)
        {
            case "ConnectionFailed":
                key = "FvcLicense_ConnectError";
                defaultMessage = "Could not reach the license server. Please check your internet connection and try again.";
                break;
            case "SeatsFull":
                key = "FvcErr_SeatsFull";
                defaultMessage = "This license is already in use on another computer. Release it from your account page at app-vendor.example first.";
                break;
            case "TrialAlreadyUsed":
                key = "FvcErr_TrialAlreadyUsed";
                defaultMessage = "This email has already used its free trial.";
                break;
            case "TrialMachineUsed":
                key = "FvcErr_TrialMachineUsed";
                defaultMessage = "A free trial has already been used on this computer.";
                break;
            case "LicenseRevoked":
                key = "FvcErr_LicenseRevoked";
                defaultMessage = "This license is no longer valid. Please contact support if you believe this is a mistake.";
                break;
            case "SubscriptionLapsed":
                key = "FvcErr_SubscriptionLapsed";
                defaultMessage = "This subscription has expired. Please renew it to continue.";
                break;
            case "AccountNotFound":
                key = "FvcErr_AccountNotFound";
                defaultMessage = "There is no account registered for this email.";
                break;
            case "LicenseNotFound":
                // This key does not repeat the code's name, so language files must define
                // FvcErr_NotFound for this case.
                key = "FvcErr_NotFound";
                defaultMessage = "This license key was not recognized. Please check it and try again.";
                break;
            default:
                key = "FvcErr_Generic";
                defaultMessage = "The license operation failed. Please try again or contact support.";
                break;
        }

        // Yields null, and so the fallback, when there is no current application, the key is not
        // found, or the resource is not a string.
        var msg = System.Windows.Application.Current?.TryFindResource(key) as string;
        return msg ?? defaultMessage;
    }
}
