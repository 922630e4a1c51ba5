/*
 * Feedback prompt: either opens a mailto link with the app version in the subject, or simply
 * closes; both choices are logged.
 */
using System;
using UnityEngine;

namespace Telolet.UI
{
	public class WindowFeedback : WindowBase
	{
		string EscapeString(string url)
		{
			// EscapeURL encodes spaces as plus signs, which mail clients show literally, so they
			// are replaced with %20.
			return WWW.EscapeURL(url).Replace("+", "%20");
		}

		public void SendMail()
		{
			Analytics.instance.LogEvent("Send Feedback");

			string email = "feedback@studio.example";
			string subject = EscapeString("Bus Fever (" + Application.version + ") Feedback");
			string body = EscapeString("");

			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);

			Close();
		}

		public void Reject()
		{
			Analytics.instance.LogEvent("Not Send Feedback");

			Close();
		}
	}
}
