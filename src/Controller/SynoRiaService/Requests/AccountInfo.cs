/*
 * Asks the service for a user's usage limit and turns the JSON reply into an AccountInfoData
 * snapshot. The constructor builds a multipart POST carrying the user id and the developer key,
 * and wires the base class's OnSuccess and OnError to private handlers. Those handlers translate
 * each outcome into at most one of OnSuccessRequest or OnFailedRequest. Data is assigned before
 * OnSuccessRequest is raised, so subscribers read the result from the sender.
 */
using System;
using SkyPath.Properties;
using BelveVo.Controller.Logger;
using BelveVo.Controller.Events;
using Newtonsoft.Json;

namespace BelveVo.Controller.SynoRiaService.Requests
{
	public class AccountInfo : ServerRequest
	{
		private readonly Logger.Logger _logger = new Logger.Logger (typeof(AccountInfo));
		public AccountInfoData Data;

		public event System.EventHandler OnSuccessRequest = null,
		                                  OnFailedRequest = null;

		/// <summary>
		/// The endpoint is built from the protocol, the service URL and the limit path. Only the
		/// user id and developer key added below are sent as parameters.
		/// </summary>
		public AccountInfo (string userId) : base(Services.Protocol, 
		                                          Resources.SkyPathSynoRiaURLString, 
		                                          Resources.SkyPathGetLimitRequestURL, 
		                                          null)
		{
			AddParameter (Resources.SkyPathSynoRiaServiceUserIDKey, userId);
			AddParameter (Resources.SkyPathSynoRiaServiceDevKeyKey, Program.ApplicationProperties.SYNORIA_DEVKEY);
			
			RequestMethod = RequestMethodType.PostMultipart;
			
			OnSuccess += new EventHandler<WebResponseEventArgs> (AccountInfo_OnSuccess);
			OnError += new EventHandler (AccountInfo_OnError);
		}

		void AccountInfo_OnSuccess (object sender, WebResponseEventArgs e)
		{
			// Only a top-level JSON object is accepted; an array or a scalar reply goes to the
			// else branch and is reported as a failure.
			var response = JavaScriptConvert.DeserializeObject (e.ResponseString);

			if (response is JavaScriptObject)
			{
				JavaScriptObject responseObject = response as JavaScriptObject;

				string version = responseObject[Resources.SkyPathSynoRiaVersionKey] as string;
				string status = responseObject[Resources.SkyPathSynoRiaStatusKey] as string;
				string count = responseObject[Resources.SkyPathSynoRiaCountKey] as string;
				string limit = responseObject[Resources.SkyPathSynoRiaLimitKey] as string;

				// Each field is read with "as string", so a non-string JSON value becomes null and
				// Convert.ToInt32 turns it into 0; a string that is not a number is a failure.
				try
				{
					// A reply whose four fields hold the strings "1", "0", "3" and "10" yields
					// Data with Version 1, Status 0, Count 3 and Limit 10.
					Data = new AccountInfoData (Convert.ToInt32 (version),
					                            Convert.ToInt32 (status),
					                            Convert.ToInt32 (count),
					                            Convert.ToInt32 (limit)
					);
				} catch (FormatException)
				{
					_logger.error ("AccountInfo_OnSuccess: Can't parse response");
					// Passes on the response arguments, so in this path failure subscribers
					// receive a WebResponseEventArgs rather than what the base class's OnError
					// supplies.
					AccountInfo_OnError (this, e);
					return;
				}

				// Success is raised with null event args; subscribers must take the parsed values
				// from Data, not from e.
				if (OnSuccessRequest == null)
				{
					_logger.error ("AccountInfo_OnSuccess: subscribers are absent!");
				} else
					OnSuccessRequest (this, null);
				
			} else
			{
				_logger.error ("AccountInfo_OnSuccess: Can't parse response");
				AccountInfo_OnError (this, e);
			}
		}

		void AccountInfo_OnError (object sender, EventArgs e)
		{
			// With no subscriber attached, a failure is only logged and otherwise dropped.
			if (OnFailedRequest == null)
			{
				_logger.error ("AccountInfo_OnError: subscribers are absent!");
			} else
				OnFailedRequest (this, e);
		}
	}
}

namespace BelveVo.Controller.SynoRiaService
{
	/// <summary>
	/// A read-only holder for the four integers parsed from the limit reply. A field that was not a
	/// JSON string arrives here as 0.
	/// </summary>
	public class AccountInfoData
	{
		public readonly int Version;
		public readonly int Status;
		public readonly int Count;
		public readonly int Limit;

		public AccountInfoData (int version, int status, int count, int limit)
		{
			Version = version;
			Status = status;
			Count = count;
			Limit = limit;
		}
	}
}
