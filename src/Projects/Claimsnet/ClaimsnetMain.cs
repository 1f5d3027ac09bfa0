/*
 * Drives Internet Explorer through a claims website to upload local claim files and download
 * report files, using settings from a web script object and the inherited base class. The
 * constructor does the whole run. It loads settings, prepares folders and registry options, and
 * creates the IE driver and the popup and abort helpers. It then chains navigation, login, upload
 * and download, where each step runs only if the one before it returned true. IeDriverEx adds the
 * nested div/table search used to reach the upload and download pages.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using mshtml;
using System.IO;

namespace WebEcs
{
	public class ClaimsnetMain : WebEcsBase
	{
		/// <summary>
		/// Shared by every method below, so it must be created in the constructor before any
		/// navigation runs.
		/// </summary>
		public IeDriverEx ieDriver;
		/// <summary>
		/// Supplies every URL, page title, frame name, element name and folder path used by the
		/// navigation methods; it is filled by InitializeWebScript in the constructor.
		/// </summary>
		public WebScript webScript;
		public AutoDialog.AutoIePopUp autoIePopUp;
		public CheckForUserAbort checkUserAbort;

		/// <summary>
		/// The main entry point for the application.
		/// </summary> 
		[STAThread]
		static void Main(string[] args) 
		{
			// All of the work happens inside the constructor, so Main only has to create the
			// object.
			new ClaimsnetMain();
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public ClaimsnetMain()
		{
			WriteActivityFile("Claimsnet Web ECS Started");
			WriteCaptureFile("Claimsnet Web ECS Started",1);
			// Runs before the transmit-mode check below, which reads alFileTypes and
			// sTransmitMode.
			LoadStartupScript();

			//if no file types, set to always send
			if (alFileTypes.Count==0 && sTransmitMode.Equals("0"))
			{
				sTransmitMode = "1";
			}
			WriteCaptureFile("Initializing Web Script",0);
			webScript = new WebScript();
			webScript.InitializeWebScript();
			// The upload and download folders are created up front, so the later directory listing
			// and emptying calls find them.
			if (!Directory.Exists(webScript.sUploadDirectory))
				Directory.CreateDirectory(webScript.sUploadDirectory);
			
			if (!Directory.Exists(webScript.sDownloadDirectory))
				Directory.CreateDirectory(webScript.sDownloadDirectory);

			// The OS settings, registry settings and popup-blocker change are applied before the
			// IE driver is created.
			InitializeOsSpecifics();
			SetDownloadDirectoryInRegistry(webScript.sDownloadDirectory);
			SetWebsiteAsTrustedSiteInRegistry(webScript.sHost,webScript.sDomain);
			DisableIePopupBlocker();
					
			WriteCaptureFile("Initializing IE driver",0);
			ieDriver = new IeDriverEx();
			// The driver's capture log is given the same writer this class uses, so both record to
			// one capture.
			ieDriver.InitializeCaptureLog(XmlCaptureWriter);
			CheckIfAndMakeIeVisible(ieDriver);

			autoIePopUp = new AutoDialog.AutoIePopUp(this,ieDriver);
			checkUserAbort = new CheckForUserAbort(this,ieDriver);

			// Each step runs only if the previous one returned true, while QuitWebAgent below runs
			// in every case. Modes "0" and "1" upload, and modes "0", "2" and "4" download; mode
			// "0" does the upload first, then the download.
			if (NavigateToWebsite())
				if (NavigateToLogInPage())
					if (LoginToWebsite())
					{
						if (sTransmitMode.Equals("0") || sTransmitMode.Equals("1"))
							if (NavigateToUploadPage())
								UploadClaimsFile();
						if (sTransmitMode.Equals("0") || sTransmitMode.Equals("2") || sTransmitMode.Equals("4"))
							if (NavigateToDownloadPage())
								DownloadReportFiles();
					}
			QuitWebAgent("Claimsnet"); //close Web Agent using Title Bar generic app name
		}
		/// <summary>
		/// Navigates to the URL home page
		/// </summary>
		public bool NavigateToWebsite()
		{
			try
			{
				WriteActivityFile("Navigating to URL " + webScript.sUrl);
				WriteCaptureFile("Navigating to URL " + webScript.sUrl,0);
				ieDriver.NavigateToUrl(webScript.sUrl,true);
				Thread.Sleep(1000);
				CheckForIe7SecurityCertificateError(ieDriver);
				// A URL that cannot be retrieved ends the run here, before the page title is
				// checked.
				if (CheckForUrlNotRetrievedError(ieDriver,webScript.sUrl))
					return false;	
				Thread.Sleep(1000);
				string sPageName = ieDriver.GetLocationName();
				// Either the home page title or the login page title counts as success, since both
				// are pages the next step can start from.
				if (sPageName.Equals(webScript.sHomePageTitle) || sPageName.Equals(webScript.sLogInPageTitle))
				{
					WriteCaptureFile("Successfully navigated to " + sPageName,0);
					return true;
				}
				WriteCaptureFile("Navigated to " + sPageName,0);
				return false;
			}
			catch (Exception e)
			{
				WriteExceptionError("Cannot access '" + webScript.sUrl + "' ",e);
				return false;
			}
		}
		/// <summary>
		/// Navigates from the web site the login page
		/// </summary>
		public bool NavigateToLogInPage()
		{
			try
			{
				WriteActivityFile("Clicking link '" + webScript.sLogInPageLink + "' to navigate to the Log In Page");
				WriteCaptureFile("Clicking link '" + webScript.sLogInPageLink + "' to navigate to the Log In Page",0);
				// The link is found by its text or name from the script, and the true argument
				// tells the driver to wait for the next page to load.
				ieDriver.ClickLink(webScript.sLogInPageLink,true);
				Thread.Sleep(1000);
				string sPageName = ieDriver.GetLocationName();
				if (sPageName.Equals(webScript.sLogInPageTitle))
				{
					WriteCaptureFile("Successfully navigated to " + sPageName,0);
					return true;
				}
				WriteCaptureFile("Navigated to " + sPageName,0);
				return false;
			}
			catch (Exception e)
			{
				WriteExceptionError("Cannot navigate to login page",e);
				return false;
			}
		}
		/// <summary>
		/// Logs in to the Website
		/// </summary>
		public bool LoginToWebsite()
		{
			string sAfterLoginPage;
			
			try
			{
				WriteActivityFile("Logging in to Claimsnet website");
				WriteCaptureFile("Setting login edit box '" + webScript.sUsernameEditBox
					+ "' with username '"+sUsername+"'",0); 
				ieDriver.SetEditBoxValue(webScript.sUsernameEditBox,sUsername);
				WriteCaptureFile("Setting password edit box '"+webScript.sPasswordEditBox
					+"' with password '********'",0);
				ieDriver.SetEditBoxValue(webScript.sPasswordEditBox,sPassword);
				WriteCaptureFile("Clicking button '"+webScript.sLogInButton+"' to login to website",0);
				// The result is true whenever no exception is raised. The page name after login is
				// logged but not compared with sMainPageTitle.
				ieDriver.ClickButton(webScript.sLogInButton,true);	
				Thread.Sleep(2000);
				sAfterLoginPage = ieDriver.GetLocationName();
				WriteCaptureFile("Page after login " + sAfterLoginPage,0);
				WriteActivityFile("Login was successful, loaded main page " + webScript.sMainPageTitle);
				WriteCaptureFile("Login was successful, loaded main page " + webScript.sMainPageTitle,0);
				return true;
			}
			catch (Exception e)
			{
				WriteExceptionError("Cannot login to website",e);
				return false;
			}
		}
		/// <summary>
		/// Navigates to the file upload page
		/// </summary>
		public bool NavigateToUploadPage()
		{
			string sCurrentPage;
			// These are the display and bottom frames where the page content appears, so the
			// searches below check both of them.
			ArrayList alFrameList = new ArrayList();
			alFrameList.Add(webScript.sDisplayFrameName);
			alFrameList.Add(webScript.sBottomFrameName);
			try
			{
				WriteActivityFile("Executing JavaScript '" + webScript.sProcessingCenterJavaScript 
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file upload page");
				WriteCaptureFile("Executing JavaScript '" + webScript.sProcessingCenterJavaScript 
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file upload page",0);
				// Two clicks are needed: the first opens a section in the navigation frame, and
				// the second clicks the table cell whose text contains sSubmitClaimsPageText
				// inside that section's div.
				ieDriver.ClickLinkInFrame(webScript.sNavigationFrameName,
					webScript.sProcessingCenterJavaScript,true);
				Thread.Sleep(1000);

				WriteActivityFile("Executing JavaScript '" + webScript.sSubmitClaimsPageJavaScript 
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file upload page");
				WriteCaptureFile("Executing JavaScript '" + webScript.sSubmitClaimsPageJavaScript
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file upload page",0);					
				ieDriver.ClickUnknownButtonWithValueInTableDataInFrame(
					webScript.sNavigationFrameName,
					webScript.sProcessingCenterDivId,
					webScript.sSubmitClaimsPageText,
					true);
				Thread.Sleep(1000);
				// Some accounts get a prompt to choose a selection first. When that message
				// appears in either frame, the configured option is picked and submitted before
				// the upload page shows.
				if (ieDriver.CheckFrameListForMessage(alFrameList,
					webScript.sSelectPmsMessage))
				{
					ieDriver.SetDropBoxValueInFrameList(alFrameList,
						webScript.sSelectPmsDropBox, webScript.sSelectPmsOption, true);
					Thread.Sleep(1000);
					ieDriver.ClickButtonInFrameList(alFrameList,
						webScript.sSelectPmsSubmitButton,true);
					Thread.Sleep(1000);
				}
				// The page name is logged only; true is returned whenever no exception is raised.
				sCurrentPage = ieDriver.GetLocationName();
				WriteCaptureFile("Page navigated to " + sCurrentPage,0);
				WriteActivityFile("Successfully loaded Claims File Upload page " + webScript.sUploadPageTitle);
				WriteCaptureFile("Successfully loaded Claims File Upload page " + webScript.sUploadPageTitle,0);
				return true;
			}
			catch (Exception e)
			{
				WriteExceptionError("Cannot navigate to claims file upload page",e);
				return false;
			}
		}

		/// <summary>
		/// Navigates to the file download page
		/// </summary>
		public bool NavigateToDownloadPage()
		{
			string sCurrentPage;
			ArrayList alFrameList = new ArrayList();
			alFrameList.Add(webScript.sDisplayFrameName);
			alFrameList.Add(webScript.sBottomFrameName);

			try
			{
				WriteActivityFile("Executing JavaScript '" + webScript.sMessageCenterJavaScript 
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file download page");
				WriteCaptureFile("Executing JavaScript '" + webScript.sMessageCenterJavaScript 
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file download page",0);
				// Same two-click path as the upload page, but through the message center section
				// and the audit reports cell.
				ieDriver.ClickLinkInFrame(webScript.sNavigationFrameName,
					webScript.sMessageCenterJavaScript,true);
				Thread.Sleep(1000);

				WriteActivityFile("Executing JavaScript '" + webScript.sAuditReportsPageJavaScript 
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file download page");
				WriteCaptureFile("Executing JavaScript '" + webScript.sAuditReportsPageJavaScript 
					+ "' in frame '" + webScript.sNavigationFrameName 
					+ "' to navigate to file download page",0);	
				ieDriver.ClickUnknownButtonWithValueInTableDataInFrame(
					webScript.sNavigationFrameName,
					webScript.sMessageCenterDivId,
					webScript.sAuditReportsText,
					true);
				Thread.Sleep(1000);

				if (ieDriver.CheckFrameListForMessage(alFrameList,
					webScript.sSelectPmsMessage))
				{
					ieDriver.SetDropBoxValueInFrameList(alFrameList,
						webScript.sSelectPmsDropBox, webScript.sSelectPmsOption, true);
					Thread.Sleep(1000);
					ieDriver.ClickButtonInFrameList(alFrameList,
						webScript.sSelectPmsSubmitButton,true);
					Thread.Sleep(1000);
				}
				// Gives the report list extra time to load before the page name is logged and the
				// list is read.
				Thread.Sleep(5000);
				sCurrentPage = ieDriver.GetLocationName();
				WriteCaptureFile("Page navigated to " + sCurrentPage,0);
				WriteActivityFile("Successfully loaded Reports File download page " + webScript.sDownloadPageTitle);
				WriteCaptureFile("Successfully loaded Reports File download page " + webScript.sDownloadPageTitle,0);
				return true;
			}
			catch (Exception e)
			{
				WriteExceptionError("Cannot navigate to claims file upload page",e);
				return false;
			}
		}
		/// <summary>
		/// Uploads claims files to web site
		/// </summary>
		public bool UploadClaimsFile()
		{
			try
			{
				int iFilesUploaded = 0;

				DirectoryInfo oDirInfo = new DirectoryInfo(webScript.sUploadDirectory);
				// Every file in the upload folder is sent, whatever its extension.
				FileInfo[] aoFiles = oDirInfo.GetFiles("*.*");
				ArrayList alFrameList = new ArrayList();
				alFrameList.Add(webScript.sDisplayFrameName);
				alFrameList.Add(webScript.sBottomFrameName);

				foreach (FileInfo oFile in aoFiles)
				{
					string sFileName = oFile.FullName;
					WriteActivityFile("Attempting to upload file '" + sFileName + "'");
					WriteCaptureFile("Attempting to upload file '" + sFileName + "'",0);
					Thread.Sleep(1000);

					// Built before the edit box is clicked, then waited on with 30 as its limit,
					// so it can handle the file chooser the click opens.
					AutoDialog.AutoFileUpload autoFileUpload = new AutoDialog.AutoFileUpload(this,ieDriver,sFileName);
					
					WriteCaptureFile("Setting edit box '" + webScript.sUploadFileEditBox 
						+ "' with upload file '" + sFileName + "'",0);
					ieDriver.ClickAndSetEditBoxInFrameList(alFrameList,
						webScript.sUploadFileEditBox, sFileName);
					Thread.Sleep(1000);
					autoFileUpload.WaitForFileUpload(30);
					Thread.Sleep(1000);
					WriteCaptureFile("Clicking submit button '" + webScript.sUploadFileButton
						+ "' to upload file",0);
					ieDriver.ClickButtonInFrameList(alFrameList, 
						webScript.sUploadFileButton, true);
					Thread.Sleep(1000);

					// Success is judged only by the success message appearing in one of the two
					// frames.
					if (ieDriver.CheckFrameListForMessage(alFrameList,
						webScript.sUploadSuccessMessage))
					{
						WriteActivityFile("File '" + sFileName + "' was successfully uploaded");
						WriteCaptureFile("File '" + sFileName + "' was successfully uploaded",0);
						iFilesUploaded = iFilesUploaded + 1;
						Thread.Sleep(1000);
						WriteActivityFile("Deleting '" + sFileName + "' from Norrimex upload folder");
						WriteCaptureFile("Deleting '" + sFileName + "' from Norrimex upload folder",0);
						
						// The local file is deleted only after the success message is seen. A file
						// without it stays in the folder and is listed again on the next run.
						oFile.Delete();

						// The tracking number is the bold text in the table cell that holds the
						// success message, and it is saved through WriteStatusFile.
						string sTrackingNumber = 
							ieDriver.GetBoldTextFromTableDataInFrameList(alFrameList,
							webScript.sUploadSuccessMessage);

						WriteActivityFile("The file tracking number is '"+ sTrackingNumber +"'");
						WriteCaptureFile("The file tracking number is '"+ sTrackingNumber +"'",0);

						WriteStatusFile(WEB_ECS_TRACKING_NUMBER, sTrackingNumber);
					}
					else
					{
						WriteCaptureFile("File upload may not have been successful",0);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				WriteExceptionError("Could not upload file via post",e);
				return false;
			}
		}
		/// <summary>
		/// Navigates to report files page and trys to download new report files
		/// </summary>
		public bool DownloadReportFiles()
		{
			ArrayList alFrameList = new ArrayList();
			alFrameList.Add(webScript.sDisplayFrameName);
			alFrameList.Add(webScript.sBottomFrameName);
			Hashtable htFileLinks = new Hashtable();

			try
			{
				// The download folder is emptied first, so it ends up holding only files from this
				// run.
				EmptyFolderOfAllFiles(webScript.sDownloadDirectory);
				SetFileDownloadOptions(alFrameList);
				ieDriver.GetFileNamesAndLinksFromMultiTableInFrameList(alFrameList,htFileLinks);
				DownloadReportFilesInList(alFrameList,htFileLinks);
			}
			catch(Exception e)
			{
				WriteExceptionError("Cannot complete file download",e);
				return false;
			}
			// The table is cleared so the second pass, over the deleted-files list, sees only that
			// list's entries. If the first pass fails, the method returns false and the second
			// pass never runs.
			htFileLinks.Clear();
			Thread.Sleep(1000);
			try
			{
				WriteCaptureFile("Clicking button '" + webScript.sDownloadViewDeletedFilesButton
				   + "' to view the deleted files list",0);
				ieDriver.ClickButtonInFrameList(alFrameList,
					webScript.sDownloadViewDeletedFilesButton, true);
				Thread.Sleep(1000);
				// Options are set again because clicking the deleted-files button loads a new list
				// page.
				SetFileDownloadOptions(alFrameList);
				ieDriver.GetFileNamesAndLinksFromMultiTableInFrameList(alFrameList,htFileLinks);
				DownloadReportFilesInList(alFrameList,htFileLinks);
			}
			catch(Exception e)
			{
				WriteExceptionError("Cannot complete file download",e);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Fill in web pages that specify which reports to download
		/// </summary>
		/// <param name="alFrameList">Markup frames to search for the web pages elements</param>
		public void SetFileDownloadOptions(ArrayList alFrameList)
		{
			Thread.Sleep(1000);
			WriteCaptureFile("Setting rows/page edit box '" + webScript.sDownloadRowsPerPageEditBox + "' with "
				+ webScript.sDownloadRowsPerPageNumber + "'",0);
			// Sets the rows per page and then the from and through dates. The set-dates button is
			// clicked last, so the site applies all three before the file links are read.
			ieDriver.SetEditBoxInFrameList(alFrameList,
				webScript.sDownloadRowsPerPageEditBox,webScript.sDownloadRowsPerPageNumber);
			WriteCaptureFile("Setting rows/page edit box '" + webScript.sDownloadDateFromEditBox + "' with "
				+ sDownloadFrom + "'",0);
			ieDriver.SetEditBoxInFrameList(alFrameList,
				webScript.sDownloadDateFromEditBox, sDownloadFrom);
			WriteCaptureFile("Setting rows/page edit box '" + webScript.sDownloadDateThruEditBox + "' with "
				+ sDownloadThru + "'",0);
			ieDriver.SetEditBoxInFrameList(alFrameList,
				webScript.sDownloadDateThruEditBox, sDownloadThru);
			WriteCaptureFile("Clicking button '" + webScript.sDownloadSetDatesButton
				+ "' for website to accept date range",0);
			ieDriver.ClickButtonInFrameList(alFrameList,
				webScript.sDownloadSetDatesButton,true);
			Thread.Sleep(1000);
		}
		/// <summary>
		/// Checks the page list for links to download report files
		/// </summary>
		/// <param name="htFileList">hash table of all files</param>
		/// <returns>number of files downloaded</returns>
		public int DownloadReportFilesInList(ArrayList alFrameList, Hashtable htFileList)
		{
			int iFilesDownloaded = 0;
			WriteCaptureFile("Begin looping through report file links for downloading",0);
			// Each key is a file name and each value holds that file's view, download and delete
			// links. Hashtable order is unspecified, so files are handled in no fixed order.
			foreach (DictionaryEntry deFile in htFileList) 
			{
				string sFilename = deFile.Key.ToString();
				IeDriver.DownloadFileData fdFile = deFile.Value as IeDriver.DownloadFileData;
				// Names that could point outside the download folder or are empty are skipped
				// before any path is built from them.
				if (!IsPlainFileName(sFilename))
				{
					WriteCaptureFile("Skipping report file '" + sFilename + "', name is not a plain file name",0);
					continue;
				}
				WriteActivityFile("Attempting to download report file '" + sFilename + "'");
				WriteCaptureFile("Attempting to download report file '" + sFilename + "'",0);

				// On IE 9 or later, the file's view page is opened and its document text is
				// written to a file, and the browser then goes back. The count returned is raised
				// only in the older-IE branch, when the download dialog reports success.
				if (iIeVersion >= 9)
				{
					ieDriver.NavigateToUrl(fdFile.FileViewLink, true);
					Thread.Sleep(1000);
					ieDriver.CreateTextFileFromDocumentTrimed(
						webScript.sDownloadDirectory+sFilename, "\r\n\r\n");
					Thread.Sleep(1000);
					WriteCaptureFile("Clicking back button to go back to file view",0);
					ieDriver.GoBack(true);
					Thread.Sleep(1000);
				}
				else
				{
					ieDriver.NavigateToUrl(fdFile.FileDownloadLink,true);
					Thread.Sleep(1000);
					// Handles the download dialog for this file. Its FileDownloaded result decides
					// whether the site copy is deleted.
					AutoDialog.AutoFileDownload autoFileDownload =
						new AutoDialog.AutoFileDownload(this,
						webScript.sDownloadDirectory, sFilename);
					if (autoFileDownload.FileDownloaded)
					{
						WriteActivityFile("ECS report file '" + sFilename + "' downloaded");
						iFilesDownloaded = iFilesDownloaded + 1;
						WriteCaptureFile("" + iFilesDownloaded+ " Files have now been downloaded",0);

						//Give IE time to get it together
						Thread.Sleep(2000);

						//Go delete the file in the website since it was downloaded
						ieDriver.NavigateToUrl(fdFile.FileDeleteLink,true);
						Thread.Sleep(1000);
					}
				}
			}
			//on IE 9 would have changed frame list by changing pages
			if (iIeVersion >= 9)
				NavigateToDownloadPage();
			return iFilesDownloaded;
		}
		/// <summary>
		/// Checks that a report file name names a single file in the download folder
		/// </summary>
		private static bool IsPlainFileName(string sFilename)
		{
			// Rejects null or blank names. For example, "   " trims to length 0 and returns false.
			if (sFilename == null || sFilename.Trim().Length == 0)
				return false;
			// GetInvalidFileNameChars includes path separators, so a name such as "..\x.txt" is
			// rejected here.
			if (sFilename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				return false;
			// Rejects names made only of dots and outer spaces. For example, " .. " trims to "..",
			// then trimming dots leaves "", so it returns false.
			if (sFilename.Trim().Trim('.').Length == 0)
				return false;
			return true;
		}
	}
	/// <summary>
	/// Extends the IE driver with a click that finds a table cell by its text inside a div with a
	/// given id.
	/// </summary>
	public class IeDriverEx : IeDriver
	{
		/// <summary>
		/// Click a button with a value with a specific &lt;div&gt; id and with sText displayed in the button
		/// </summary>
		/// <param name="sFrameName">Name of &lt;frame&gt; within markup to look for button</param>
		/// <param name="sDivId">Id of the &lt;div&gt; to look for within the &lt;frame&gt;</param>
		/// <param name="sText">Text of the button to click</param>
		/// <param name="bWait">True to wait for the next page to load, false if no page load expected</param>
		public bool ClickUnknownButtonWithValueInTableDataInFrame(string sFrameName,string sDivId,
			string sText, bool bWait) 
		{
			WriteCaptureLogMessage("Web Driver method ClickUnknownButtonWithValueInFrame() accessed",0);
			// Searches only the named frame's document. Elements are matched by tag name in upper
			// case, and an element with no id never matches sDivId.
			IHTMLDocument2 hd2 = GetDocument2FromFrame(sFrameName);
			IHTMLElementCollection hecCollection = hd2.all;
			// The URL is captured before the click so the page-load wait can compare against it.
			string sUrl = GetLocationUrl();

			WriteCaptureLogMessage("Original URL is " + sUrl,0);
			//
			//each element on the web page is looped thru until the link with 
			//the matching text is found
			//
			bool bClicked = false;

			foreach (IHTMLElement ih in hecCollection) 
			{
				//find div with specific id
				if (ih.tagName.ToUpper().Equals("DIV") && sDivId.Equals(ih.id))
				{
					// Each level reads only direct children, so the path must be div, table,
					// tbody, tr, td with no wrapper elements between them.
					IHTMLElementCollection hecDivCollection = (IHTMLElementCollection)ih.children;
					//find table within div
					foreach (IHTMLElement ihTable in hecDivCollection) 
					{
						if (ihTable.tagName.ToUpper().Equals("TABLE"))
						{
							IHTMLElementCollection hecTableCollection = (IHTMLElementCollection)ihTable.children;

							//find tbody within table
							foreach (IHTMLElement ihTableBody in hecTableCollection) 
							{
								if (ihTableBody.tagName.ToUpper().Equals("TBODY"))
								{
									IHTMLElementCollection hecTableBodyCollection = (IHTMLElementCollection)ihTableBody.children;

									//find tr within tbody
									foreach (IHTMLElement ihTableRow in hecTableBodyCollection) 
									{
										if (ihTableRow.tagName.ToUpper().Equals("TR"))
										{
											IHTMLElementCollection hecTableRowCollection = (IHTMLElementCollection)ihTableRow.children;

											//find td within tr
											foreach (IHTMLElement ihTableData in hecTableRowCollection) 
											{
												// A cell matches if its text contains sText
												// anywhere, and null inner text is treated as empty.
												// For example, sText "Reports" matches a cell
												// reading "Audit Reports".
												if (ihTableData.tagName.ToUpper().Equals("TD") && (ihTableData.innerText ?? "").IndexOf(sText) >= 0)
												{
													string sButtonHTML = ihTableData.outerHTML;
													WriteCaptureLogMessage("Found button '" + sButtonHTML + "', clicking it",0);
													ihTableData.click();
													bClicked = true;
													if (!bWait)
														break;
													// Passes the table and the original URL so the
													// driver can wait for the page to change after the
													// click.
													WaitForPageForElementClick(sUrl,ihTable);
													break;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			WriteCaptureLogMessage("Web Driver method ClickUnknownButtonWithValueInFrame() complete",0);
			// True means at least one matching cell was clicked, and false means none was found.
			return bClicked;
		}
	}
}
