/*
 * Posts the logon name and password as a multipart form to the login server and accepts the reply
 * only when its body is exactly "OK". On success it sets SuccessfullyValidated and raises
 * OnValidationSuccess with the full web response, which Login reads cookies from. On any other
 * body, or on a transport error, it clears the stored credentials and raises OnValidationError.
 */
using System;
using Newtonsoft.Json;
using BelveVo.Controller.Events;
using BelveVo.Controller.Logger;
using SkyPath.Properties;

namespace BelveVo.Controller.SynoRiaService.Requests
{
    public class ValidateAccount : ServerRequest
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(ValidateAccount));

        public event EventHandler<WebResponseEventArgs> OnValidationSuccess;
        public event EventHandler OnValidationError;
        public bool SuccessfullyValidated;
        public string LogonName;
        public string Password;

        public ValidateAccount(string logonName, string password, bool noCookie = true) :
            base(Services.Protocol, Resources.SkyPathSynoRiaURLString, Resources.SkyPathLoginServerURL)
        {
            SuccessfullyValidated = false;
            LogonName = logonName;
            Password = password;

            AddParameter(Resources.SkyPathArgumentUserName, logonName);
            AddParameter(Resources.SkyPathArgumentPassword, password);
            // noCookie defaults to true and adds a flag parameter of "1". Login passes false so
            // the reply carries the cookies it parses.
            if (noCookie) AddParameter(Resources.SkyPathArgumentNoCookie, "1");

            RequestMethod = RequestMethodType.PostMultipart;
            OnSuccess += ValidateAccount_OnSuccess;
            OnError += ValidateAccount_OnError;
            
        }

        private void ValidateAccount_OnError(object sender, EventArgs e)
        {
            SuccessfullyValidated = false;
            LogonName = null;
            Password = null;

            if (OnValidationError == null) _logger.error("ValidateAccount_OnError: subscribers are absent!");
            else OnValidationError(this, e);
        }

        private void ValidateAccount_OnSuccess(object sender, WebResponseEventArgs webResponseEventArgs)
        {
            // The comparison is exact and case-sensitive, so "ok" or "OK" followed by a newline
            // counts as failure.
            if (webResponseEventArgs.ResponseString.Equals("OK"))
            {
                SuccessfullyValidated = true;
                if (OnValidationSuccess == null) _logger.error("ValidateAccount_OnSuccess: subscribers are absent!");
                else OnValidationSuccess(this, webResponseEventArgs);
            }
            else
            {
                SuccessfullyValidated = false;
                LogonName = null;
                Password = null;
                // The fields are cleared here and again in the error handler, which receives the
                // web response args as its event args.
                ValidateAccount_OnError(this, webResponseEventArgs);
            }
        }
    }
}
