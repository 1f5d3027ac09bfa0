using System;
using System.IO;
using System.Threading;

namespace WebEcs.AutoDialog
{
	/// <summary>
	/// Closes IE's pop-up dialogs, watching for them in a background thread
	/// </summary>
	public class AutoIePopUp
	{
		private static readonly string[] POPUP_TITLES = { "Message from webpage", "Windows Internet Explorer", "Security Alert" };
		private WebEcsBase webEcsBase;

		public AutoIePopUp(WebEcsBase webEcsBase, IeDriver ieDriver)
		{
			this.webEcsBase = webEcsBase;
			// The watcher is a background thread, so it never keeps the process alive after the
			// main work ends.
			Thread thWatch = new Thread(new ThreadStart(WatchForPopUps));
			thWatch.IsBackground = true;
			thWatch.Start();
		}
		private void WatchForPopUps()
		{
			// This loop never exits. Each pass looks for every title once and then waits one
			// second, for as long as the process runs.
			while (true)
			{
				foreach (string sTitle in POPUP_TITLES)
				{
					IntPtr hWnd = WebEcsBase.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sTitle);
					if (hWnd != IntPtr.Zero)
					{
						webEcsBase.WriteCaptureFile("Closing IE pop-up '" + sTitle + "'", 0);
						// PostMessage only queues WM_CLOSE and returns, so a dialog that does not
						// respond cannot stall the watcher. A window still open on the next pass
						// is posted to again.
						WebEcsBase.PostMessage(hWnd, WebEcsBase.WM_CLOSE, 0, 0);
					}
				}
				Thread.Sleep(1000);
			}
		}
	}
	/// <summary>
	/// Answers a dialog of IE with a file name: types it into the dialog's edit box and clicks its button
	/// </summary>
	public class AutoDialogAnswer
	{
		private const uint WM_SETTEXT = 0x000C;
		private const uint BM_CLICK = 0x00F5;
		protected WebEcsBase webEcsBase;
		protected bool bAnswered = false;

		/// <summary>
		/// Looks for the dialog titled sTitle, at most iSeconds, and answers it with sFileName; true once answered
		/// </summary>
		protected bool AnswerDialog(string sTitle, string sButton, string sFileName, int iSeconds)
		{
			// This makes iSeconds * 4 + 1 looks, 250 ms apart. For example, 60 gives 241 looks,
			// and 0 gives a single look.
			for (int i = 0; i <= iSeconds * 4; i++)
			{
				IntPtr hDialog = WebEcsBase.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, sTitle);
				if (hDialog != IntPtr.Zero)
				{
					webEcsBase.WriteCaptureFile("Answering '" + sTitle + "' with '" + sFileName + "'", 0);
					WebEcsBase.SendMessage(WebEcsBase.FindWindowEx(hDialog, IntPtr.Zero, "Edit", null), WM_SETTEXT, 0, sFileName);
					WebEcsBase.SendMessage(WebEcsBase.FindWindowEx(hDialog, IntPtr.Zero, "Button", sButton), BM_CLICK, 0, null);
					// bAnswered is set before returning. WaitForFileUpload reads it from another
					// thread.
					return bAnswered = true;
				}
				Thread.Sleep(250);
			}
			return false;
		}
	}
	/// <summary>
	/// Answers IE's "Choose File to Upload" dialog with the file name, in a background thread
	/// </summary>
	public class AutoFileUpload : AutoDialogAnswer
	{
		private const string UPLOAD_DIALOG_TITLE = "Choose File to Upload";
		private string sFileName;

		public AutoFileUpload(WebEcsBase webEcsBase, IeDriver ieDriver, string sFileName)
		{
			this.webEcsBase = webEcsBase;
			this.sFileName = sFileName;
			Thread thAnswer = new Thread(new ThreadStart(AnswerUploadDialog));
			thAnswer.IsBackground = true;
			thAnswer.Start();
		}
		private void AnswerUploadDialog()
		{
			// The mnemonic ampersand is part of the button's window text, so the title match has
			// to include it.
			AnswerDialog(UPLOAD_DIALOG_TITLE, "&Open", sFileName, 60);
		}
		/// <summary>
		/// Waits, at most iSeconds, while the upload dialog is open and not yet answered
		/// </summary>
		public void WaitForFileUpload(int iSeconds)
		{
			// The wait ends when the dialog is answered, when no window has the dialog's title, or
			// after iSeconds * 4 pauses of 250 ms. If the dialog is not open yet, it returns at
			// once.
			for (int i = 0; i < iSeconds * 4 && !bAnswered
				&& WebEcsBase.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, UPLOAD_DIALOG_TITLE) != IntPtr.Zero; i++)
				Thread.Sleep(250);
		}
	}
	/// <summary>
	/// Answers IE's File Download and Save As dialogs with the folder and file name, and waits for the file
	/// </summary>
	public class AutoFileDownload : AutoDialogAnswer
	{
		private const int DOWNLOAD_WAIT_SECONDS = 30;
		public bool FileDownloaded = false;

		public AutoFileDownload(WebEcsBase webEcsBase, string sFolder, string sFileName)
		{
			this.webEcsBase = webEcsBase;
			// The parts are joined as plain strings, so sFolder must end with a path separator.
			string sFullName = sFolder + sFileName;
			// This constructor blocks for up to 120 passes of about 250 ms, and stops as soon as
			// the file exists. File Download gets one look per pass. Save As is waited for, up to
			// 5 s, only after File Download was answered.
			for (int i = 0; i < DOWNLOAD_WAIT_SECONDS * 4 && !File.Exists(sFullName); i++)
			{
				if (AnswerDialog("File Download", "&Save", sFullName, 0))
					AnswerDialog("Save As", "&Save", sFullName, 5);
				Thread.Sleep(250);
			}
			FileDownloaded = File.Exists(sFullName);
		}
	}
}
