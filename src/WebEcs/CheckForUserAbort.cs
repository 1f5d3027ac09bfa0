/*
 * Hooks the browser's quit event and, unless a quit is already under way, logs an abort, shuts
 * down the agent and exits the process with code 1.
 */
using System;

namespace WebEcs
{
	/// <summary>
	/// Ends the run when the user closes Internet Explorer
	/// </summary>
	public class CheckForUserAbort
	{
		private WebEcsBase webEcsBase;

		public CheckForUserAbort(WebEcsBase webEcsBase, IeDriver ieDriver)
		{
			this.webEcsBase = webEcsBase;
			ieDriver.ieBrowser.OnQuit += new SHDocVw.DWebBrowserEvents2_OnQuitEventHandler(IeQuit);
		}
		private void IeQuit()
		{
			// A quit already under way should not be logged as a user abort.
			if (webEcsBase.bQuitting)
				return;
			webEcsBase.WriteActivityFile("Internet Explorer was closed by the user, the run is aborted");
			webEcsBase.QuitWebAgent("Claimsnet");
			Environment.Exit(1);
		}
	}
}
