using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace WebEcs
{
	/// <summary>
	/// Base of the Web ECS agents: startup script, activity, capture and status files, IE settings
	/// </summary>
	public class WebEcsBase
	{
		/// <summary>
		/// These are fixed paths. The folder must exist before the capture writer is created or the
		/// other files are written.
		/// </summary>
		private const string STARTUP_SCRIPT_FILE = "c:\\norrimex\\ecs\\WebEcsStartup.ccs";
		private const string ACTIVITY_FILE = "c:\\norrimex\\ecs\\WebEcsActivity.txt";
		private const string CAPTURE_FILE = "c:\\norrimex\\ecs\\WebEcsCapture.xml";
		private const string STATUS_FILE = "c:\\norrimex\\ecs\\WebEcsStatus.txt";
		private const string IE_CANNOT_DISPLAY_TITLE = "Internet Explorer cannot display the webpage";
		private const string IE_CERTIFICATE_ERROR_TITLE = "Certificate Error: Navigation Blocked";
		private const string IE_CERTIFICATE_CONTINUE_LINK = "Continue to this website (not recommended).";
		public const uint WM_CLOSE = 0x0010;
		public const string WEB_ECS_TRACKING_NUMBER = "TrackingNumber";

		public string sUsername = "";
		public string sPassword = "";
		public string sTransmitMode = "0";
		public ArrayList alFileTypes = new ArrayList();
		public string sDownloadFrom = "";
		public string sDownloadThru = "";
		public bool bShowIe = false;
		public int iIeVersion = 0;
		public bool bQuitting = false;
		public XmlTextWriter XmlCaptureWriter;

		[DllImport("user32.dll")]
		public static extern IntPtr FindWindowEx(IntPtr hParent, IntPtr hAfter, string sClass, string sTitle);
		[DllImport("user32.dll")]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder sbText, int iMax);
		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, uint uMsg, int wParam, string lParam);
		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, uint uMsg, int wParam, int lParam);

		/// <summary>
		/// Opens the XML capture file
		/// </summary>
		public WebEcsBase()
		{
			// Opening the file by name truncates the capture of any earlier run. The root element
			// stays open until QuitWebAgent ends the document.
			XmlCaptureWriter = new XmlTextWriter(CAPTURE_FILE, Encoding.UTF8);
			XmlCaptureWriter.Formatting = Formatting.Indented;
			XmlCaptureWriter.WriteStartDocument();
			XmlCaptureWriter.WriteStartElement("WebEcsCapture");
		}
		/// <summary>
		/// Reads user name, password, transmit mode, file types, download dates and IE visibility
		/// </summary>
		public void LoadStartupScript()
		{
			if (!File.Exists(STARTUP_SCRIPT_FILE))
			{
				WriteActivityFile("Startup script '" + STARTUP_SCRIPT_FILE + "' not found");
				return;
			}
			XmlTextReader xtrReader = new XmlTextReader(STARTUP_SCRIPT_FILE);
			// With no resolver, the reader fetches no external resources such as DTDs.
			xtrReader.XmlResolver = null;
			try
			{
				while (xtrReader.Read())
				{
					if (!xtrReader.IsStartElement())
						continue;
					string sName = xtrReader.Name;
					// Unknown elements are ignored. A repeated element keeps its last value,
					// except FileType, which accumulates.
					if (sName == "Username")
						sUsername = xtrReader.ReadString();
					else if (sName == "Password")
						sPassword = xtrReader.ReadString();
					else if (sName == "TransmitMode")
						sTransmitMode = xtrReader.ReadString().Trim();
					else if (sName == "FileType")
						alFileTypes.Add(xtrReader.ReadString());
					else if (sName == "DownloadFrom")
						sDownloadFrom = xtrReader.ReadString();
					else if (sName == "DownloadThru")
						sDownloadThru = xtrReader.ReadString();
					else if (sName == "ShowIe")
						bShowIe = xtrReader.ReadString().Trim() == "1";
				}
			}
			finally
			{
				xtrReader.Close();
			}
		}
		/// <summary>
		/// Appends a time stamped line to the activity file
		/// </summary>
		public void WriteActivityFile(string sMessage)
		{
			lock (this)
				File.AppendAllText(ACTIVITY_FILE, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sMessage + Environment.NewLine);
		}
		/// <summary>
		/// Writes an element into the XML capture file
		/// </summary>
		public void WriteCaptureFile(string sMessage, int iLevel)
		{
			lock (this)
				if (XmlCaptureWriter.WriteState != WriteState.Closed)
				{
					XmlCaptureWriter.WriteStartElement("Capture");
					XmlCaptureWriter.WriteAttributeString("Time", DateTime.Now.ToString("HH:mm:ss"));
					XmlCaptureWriter.WriteAttributeString("Level", iLevel.ToString());
					XmlCaptureWriter.WriteString(sMessage);
					XmlCaptureWriter.WriteEndElement();
					// Each element is flushed at once, so the file holds every message written so
					// far even if the process ends abruptly.
					XmlCaptureWriter.Flush();
				}
		}
		/// <summary>
		/// Writes the message and the exception to the activity and capture files
		/// </summary>
		public void WriteExceptionError(string sMessage, Exception e)
		{
			WriteActivityFile(sMessage + ": " + e.Message);
			// The activity file gets only the exception message. The capture file gets the full
			// text, including the stack trace.
			WriteCaptureFile(sMessage + ": " + e.ToString(), 0);
		}
		/// <summary>
		/// Appends a key and its value to the status file
		/// </summary>
		public void WriteStatusFile(string sKey, string sValue)
		{
			// The file is appended to, so a key written twice appears twice.
			File.AppendAllText(STATUS_FILE, sKey + "=" + sValue + Environment.NewLine);
		}
		/// <summary>
		/// Reads the major version of Internet Explorer from the registry, 0 where none
		/// </summary>
		public void InitializeOsSpecifics()
		{
			iIeVersion = 0;
			RegistryKey rkIe = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer");
			if (rkIe == null)
				return;
			// svcVersion is preferred over Version. For example, "7.00.6000" gives 7. With neither
			// value present the string is "" and the version stays 0.
			string sVersion = (string)(rkIe.GetValue("svcVersion") ?? rkIe.GetValue("Version", ""));
			rkIe.Close();
			// When TryParse fails it sets the out value to 0.
			int.TryParse(sVersion.Split('.')[0], out iIeVersion);
			WriteCaptureFile("Internet Explorer version " + iIeVersion, 0);
		}
		/// <summary>
		/// Sets the folder IE saves downloaded files to
		/// </summary>
		public void SetDownloadDirectoryInRegistry(string sDirectory)
		{
			SetRegistryValue("Software\\Microsoft\\Internet Explorer\\Main", "Default Download Directory", sDirectory);
		}
		/// <summary>
		/// Puts the website in IE's trusted sites zone
		/// </summary>
		public void SetWebsiteAsTrustedSiteInRegistry(string sHost, string sDomain)
		{
			// In ZoneMap, the value name "*" covers every protocol, and the data 2 puts the host
			// in the Trusted Sites zone.
			SetRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\"
				+ sDomain + "\\" + sHost, "*", 2);
		}
		/// <summary>
		/// Turns IE's pop-up blocker off
		/// </summary>
		public void DisableIePopupBlocker()
		{
			SetRegistryValue("Software\\Microsoft\\Internet Explorer\\New Windows", "PopupMgr", "no");
		}
		private void SetRegistryValue(string sKey, string sName, object oValue)
		{
			try
			{
				// CreateSubKey opens the key, or creates it when it is missing, under the current
				// user only. Any failure is logged instead of thrown.
				RegistryKey rkKey = Registry.CurrentUser.CreateSubKey(sKey);
				rkKey.SetValue(sName, oValue);
				rkKey.Close();
				WriteCaptureFile("Registry '" + sKey + "' value '" + sName + "' set to '" + oValue + "'", 0);
			}
			catch (Exception e)
			{
				WriteExceptionError("Cannot set registry '" + sKey + "'", e);
			}
		}
		/// <summary>
		/// Returns true when IE shows its page for a URL it could not retrieve
		/// </summary>
		public bool CheckForUrlNotRetrievedError(IeDriver ieDriver, string sUrl)
		{
			if (ieDriver.GetLocationName().IndexOf(IE_CANNOT_DISPLAY_TITLE) < 0)
				return false;
			WriteActivityFile("The URL '" + sUrl + "' could not be retrieved");
			WriteCaptureFile("The URL '" + sUrl + "' could not be retrieved", 0);
			return true;
		}
		/// <summary>
		/// Clicks through IE 7's certificate error page
		/// </summary>
		public void CheckForIe7SecurityCertificateError(IeDriver ieDriver)
		{
			if (ieDriver.GetLocationName().IndexOf(IE_CERTIFICATE_ERROR_TITLE) < 0)
				return;
			WriteCaptureFile("Clicking through the security certificate error page", 0);
			ieDriver.ClickLink(IE_CERTIFICATE_CONTINUE_LINK, true);
		}
		/// <summary>
		/// Shows IE when the startup script says so
		/// </summary>
		public void CheckIfAndMakeIeVisible(IeDriver ieDriver)
		{
			if (bShowIe)
				ieDriver.ieBrowser.Visible = true;
		}
		/// <summary>
		/// Deletes the files in a folder
		/// </summary>
		public void EmptyFolderOfAllFiles(string sFolder)
		{
			// Only the files directly in sFolder are deleted. Subfolders and their contents stay.
			foreach (string sFile in Directory.GetFiles(sFolder))
				File.Delete(sFile);
		}
		/// <summary>
		/// Closes the windows whose title holds sName and ends the capture file
		/// </summary>
		public void QuitWebAgent(string sName)
		{
			bQuitting = true;
			WriteActivityFile("Closing " + sName + " Web ECS");
			WriteCaptureFile("Closing " + sName + " Web ECS", 1);
			IntPtr hWnd = IntPtr.Zero;
			// Each call continues the enumeration of top-level windows after the previous handle.
			// Titles longer than 255 characters are cut before the match.
			while ((hWnd = FindWindowEx(IntPtr.Zero, hWnd, null, null)) != IntPtr.Zero)
			{
				StringBuilder sbTitle = new StringBuilder(256);
				GetWindowText(hWnd, sbTitle, sbTitle.Capacity);
				if (sbTitle.ToString().IndexOf(sName) >= 0)
					PostMessage(hWnd, WM_CLOSE, 0, 0);
			}
			// Under the lock, no capture write from another thread can land between ending the
			// document and closing it. Later writes see the Closed state and are skipped.
			lock (this)
			{
				XmlCaptureWriter.WriteEndDocument();
				XmlCaptureWriter.Close();
			}
		}
	}
}
