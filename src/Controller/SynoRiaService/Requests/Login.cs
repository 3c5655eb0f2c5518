/*
 * Logs in through ValidateAccount with cookies enabled. Once validation succeeds, it pulls the
 * user id and user name out of the returned cookie string and raises OnSuccessRequest carrying the
 * user id. Failures are passed on as OnFailedRequest with null args.
 */
using System;
using Newtonsoft.Json;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    class Login : ValidateAccount
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(Login));

        public event EventHandler<StringEventArgs> OnSuccessRequest;
        public event EventHandler OnFailedRequest;

        public string UserId;
        public string UserName;
        
        public Login(string userName, string password) :
            base(userName, password, false)
        {
            OnValidationSuccess += Login_OnSuccess;
            OnValidationError += Login_OnError;
        }

        private void Login_OnSuccess(object sender, WebResponseEventArgs eventArgs)
        {
            // Takes the last occurrence of the key and skips one more character for the separator,
            // then stops at the next ';'. For example, a cookie ending "KEY=12345; path=/" yields
            // "12345". A value with no following ';' makes IndexOf return -1, and Substring then
            // throws.
            var userIdCookieStart = eventArgs.Cookie.LastIndexOf(Resources.SkyPathSynoRiaMyImagesKey);
            var tempStr = eventArgs.Cookie.Substring(userIdCookieStart + Resources.SkyPathSynoRiaMyImagesKey.Length + 1);
            var userIdCookieEnd = tempStr.IndexOf(';');
            UserId = tempStr.Substring(0, userIdCookieEnd);

            // The same extraction is repeated for the user name, reusing the user id variables.
            userIdCookieStart = eventArgs.Cookie.LastIndexOf(Resources.SkyPathSynoRiaUsernameKey);
            tempStr = eventArgs.Cookie.Substring(userIdCookieStart + Resources.SkyPathSynoRiaUsernameKey.Length + 1);
            userIdCookieEnd = tempStr.IndexOf(';');
            UserName = tempStr.Substring(0, userIdCookieEnd);
            
            if (OnSuccessRequest == null) _logger.error("Login_OnSuccess: subscribers are absent!");
            else OnSuccessRequest(this, new StringEventArgs(UserId));
        }

        private void Login_OnError(object sender, EventArgs e)
        {
            if (OnFailedRequest == null) _logger.error("Login_OnError: subscribers are absent!");
            else OnFailedRequest(this, null);
        }
    }
}
