/*
 * Holds the settings for scripting a web site as public string fields with built-in defaults, and
 * lets an XML file override them. These settings cover directories, URLs, page titles, form and
 * control names, and javascript links. InitializeWebScript opens the file at a fixed path, walks
 * its nodes, and hands each start element to ProcessXmlElement. ProcessXmlElement compares the
 * element name with the key constants and copies the element's text into the matching field.
 * Callers get file values only after InitializeWebScript has run; before that, or without the
 * file, the defaults apply.
 */
using System.IO;
using System.Xml;

namespace WebEcs
{
    /// <summary>
    /// One instance carries one set of values, and InitializeWebScript changes its fields in place,
    /// so calling it again re-applies the file over whatever the fields hold at that moment.
    /// </summary>
    public class WebScript
    {
 		/// <summary>
 		/// Fixed location of the settings file; no other path is tried.
 		/// </summary>
 		private const string CLAIMSNET_SCRIPT_FILE = "c:\\norrimex\\ecs\\Claimsnet\\ClaimsnetScript.ccs";
		/// <summary>
		/// Each constant below is an XML element name that ProcessXmlElement matches with ordinal,
		/// case-sensitive string comparison to choose the field it fills.
		/// </summary>
		private const string SCRIPT_VERSION = "ScriptVersion";
		private const string UPLOAD_DIRECTORY = "UploadDirectory";
		private const string DOWNLOAD_DIRECTORY = "DownloadDirectory";
		private const string URL = "Url";
		private const string DOMAIN = "Domain";
		private const string HOST = "Host";
		private const string HOME_PAGE_TITLE = "HomePageTitle";
		private const string LOGIN_PAGE_LINK = "LogInPageLink";	// The text for the link that takes you to the login page
		private const string LOGIN_PAGE_TITLE = "LogInPageTitle";
		private const string LOGIN_FORM_NAME = "LoginFormName";
		private const string USERNAME_EDITBOX = "UsernameEditBox";
		private const string PASSWORD_EDITBOX = "PasswordEditBox";
		/// <summary>
		/// The element for this setting is named SubmitButton, so a file must use that tag to
		/// override sLogInButton.
		/// </summary>
		private const string LOGIN_BUTTON = "SubmitButton";
		private const string MAIN_PAGE_TITLE = "MainPageTitle";
		private const string NAVIGATION_FRAME_NAME = "NavigationFrameName";
		private const string UPLOAD_PAGE_URL = "UploadPageUrl";
		private const string PROCESSING_CENTER_JAVASCRIPT = "ProcessingCenterJavaScript";
		private const string SUBMIT_CLAIMS_PAGE_JAVASCRIPT = "SubmitClaimsPageJavaScript";
		private const string PROCESSING_CENTER_DIV_ID = "ProcessingCenterDivId";
		private const string SUBMIT_CLAIMS_PAGE_TEXT = "SubmitClaimsPageText";
		/// <summary>
		/// The tag is matched exactly as spelled here, SelectPmsMesage, so a file entry meant for
		/// sSelectPmsMessage must use this spelling.
		/// </summary>
		private const string SELECT_PMS_MESSAGE = "SelectPmsMesage";
		private const string SELECT_PMS_DROP_BOX = "SelectPmsDropBox";
		private const string SELECT_PMS_OPTION = "SelectPmsOption";
		private const string SELECT_PMS_SUBMIT_BUTTON = "SelectPmsSubmitButton";
		private const string DISPLAY_FRAME_NAME = "DisplayFrameName";
		private const string BOTTOM_FRAME_NAME = "BottomFrameName";
		private const string UPLOAD_PAGE_TITLE = "UploadPageTitle";
		private const string UPLOAD_FILE_EDIT_BOX = "UploadFileEditBox";
		private const string UPLOAD_FILE_BUTTON = "UploadFileButton";
		private const string UPLOAD_SUCCESS_MESSAGE = "UploadSuccessMessage";
		private const string DOWNLOAD_PAGE_URL = "DownloadPageUrl";
		private const string MESSAGE_CENTER_JAVASCRIPT = "MessageCenterJavaScript";
		private const string AUDIT_REPORTS_PAGE_JAVASCRIPT = "AuditReportsPageJavaScript";
		private const string MESSAGE_CENTER_DIV_ID = "MessageCenterDivId";
		private const string AUDIT_REPORTS_TEXT = "AuditReportsText";
		private const string DOWNLOAD_PAGE_TITLE = "DownloadPageTitle";
		private const string DOWNLOAD_ROWS_PER_PAGE_EDITBOX = "DownloadRowsPerPageEditBox";
		private const string DOWNLOAD_ROWS_PER_PAGE_NUMBER = "DownloadRowsPerPageNumber";
		private const string DOWNLOAD_DATE_FROM_EDITBOX = "DownloadDateFromEditBox";
		private const string DOWNLOAD_DATE_THRU_EDITBOX = "DownloadDateThruEditBox";
		private const string DOWNLOAD_SET_DATES_BUTTON = "DownloadSetDatesButton";
		private const string DOWNLOAD_VIEW_DELETED_FILES_BUTTON = "DownloadViewDeletedFilesButton";
		private const string BACK_BUTTON = "BackButton";

		/// <summary>
		/// Defaults apply when the file is absent or lacks the element, and each field is
		/// overwritten only when ProcessXmlElement finds its element.
		/// </summary>
		public string sVersion = "0";
		/// <summary>
		/// Directory defaults end with a backslash, but values read from the file are stored
		/// exactly as written, with no separator added.
		/// </summary>
		public string sUploadDirectory = "c:\\norrimex\\ecs\\Claimsnet\\Upload\\";
		public string sDownloadDirectory = "c:\\norrimex\\ecs\\Claimsnet\\Download\\";
		public string sUrl = "https://www.claimsnet.com/services/";
		public string sDomain = "claimsnet.com";
		public string sHost= "www";
		public string sHomePageTitle = "Claimsnet.com - Home";
		public string sLogInPageLink = "Log In";	// The text for the link that takes you to the login page
		public string sLogInPageTitle = "Claimsnet.com Services";
		public string sLogInFormName = "frmDefault";
		public string sUsernameEditBox = "UserName";
		public string sPasswordEditBox = "Password";
		public string sLogInButton = "submit";
		public string sMainPageTitle = "Claimsnet.com Services";
		public string sNavigationFrameName = "navigation";
		public string sUploadPageUrl = "https://www.claimsnet.com/services/PC/Claims/claim_upload.asp";
		/// <summary>
		/// The javascript: values are kept as opaque text; this class never parses or runs them.
		/// </summary>
		public string sProcessingCenterJavaScript = "javascript:selectTab('Tab_Processing_Center_d');GoTo('/services/display.asp?bottom=pc/splash.asp');";
		public string sSubmitClaimsPageJavaScript = "javascript:LockLinkIE4('NavSubLinkLocked','k1');GoTo('/services/pc/claims/check_claims.asp?PracticeType=H','100')";
		public string sProcessingCenterDivId ="Tab_Processing_Center_Links";
		public string sSubmitClaimsPageText = "Professional Claims";
		public string sSelectPmsMessage = "Select Your Practice Management System";
		public string sSelectPmsDropBox = "PMSChoice";
		public string sSelectPmsOption = "UNKNOWN (PMS NOT FOUND) (0)";
		public string sSelectPmsSubmitButton = "btnSubmit";
		public string sDisplayFrameName = "display";
		public string sBottomFrameName = "bottom";
		public string sUploadPageTitle = "Claimsnet.com Services";
		public string sUploadFileEditBox = "trxfile";
		public string sUploadFileButton = "btnSubmit";
		public string sUploadSuccessMessage = "We have received your claim file and it is being processed.";
		public string sDownloadPageUrl	 = "https://www.claimsnet.com/services/mc/MessageCenter.asp";
		public string sMessageCenterJavaScript = "javascript:selectTab('Tab_Message_Center_d');GoTo('/services/display.asp?bottom=mc/splash.asp');";
		public string sAuditReportsPageJavaScript = "javascript:LockLinkIE4('NavLinkLocked','l2');GoTo('/services/display.asp?bottom=%2Fservices%2Fmc%2FMessageCenter%2Easp%3FintMsgType%3D1%26title%3DA%26Init%3DTrue','100')";
		public string sMessageCenterDivId = "Tab_Message_Center_Links";
		public string sAuditReportsText = "Audit Reports";
		public string sDownloadPageTitle = "Message Center";
		public string sDownloadRowsPerPageEditBox = "txtPageRows";
		/// <summary>
		/// Kept as text rather than a number, since the file value is copied without parsing or
		/// range checks.
		/// </summary>
		public string sDownloadRowsPerPageNumber = "99";
		public string sDownloadDateFromEditBox = "dtmDateFrom";
		public string sDownloadDateThruEditBox = "dtmDateThru";
		public string sDownloadSetDatesButton = "button6";
		public string sDownloadViewDeletedFilesButton = "button1";
		public string sBackButton = "Back";

		/// <summary>
		/// Loads overrides from the settings file into this instance's fields, leaving the defaults
		/// for any setting the file does not mention.
		/// </summary>
		public void InitializeWebScript()
		{
			// A missing file is not an error: the method returns and every field keeps its current
			// value.
			if ( File.Exists( CLAIMSNET_SCRIPT_FILE ))
			{
				XmlTextReader	xtrReader = new XmlTextReader ( CLAIMSNET_SCRIPT_FILE	);
				// With a null resolver the reader does not fetch external DTDs or entities the
				// file refers to.
				xtrReader.XmlResolver = null;
				try
				{
					// Consumes the first node before the loop, which is normally the XML
					// declaration; if the file starts with an element instead, that element is
					// skipped and never reaches ProcessXmlElement.
					xtrReader.Read();
					// Read returns false at end of file, ending the loop. Malformed XML throws
					// from here; the finally block still closes the file, and fields assigned
					// before the error keep their new values.
					while ( xtrReader.Read() ) 
					{
						// IsStartElement first skips whitespace, comments and processing
						// instructions, so only start tags pass. Elements match at any depth, so
						// nesting in the file does not affect which fields are set.
						if ( xtrReader.IsStartElement() )
						{
							ProcessXmlElement( xtrReader );
						}
					}
				}
				finally
				{
					// Runs on success and on exception, so the file handle is always released.
					xtrReader.Close();
				}
			}
		}

		public void ProcessXmlElement( System.Xml.XmlTextReader xtrReader )
		{
			if ( xtrReader.Name == SCRIPT_VERSION )
			{
				// Steps from the start tag onto its content; ReadString then joins consecutive
				// text nodes and stops at the first other node, normally the end tag.
				xtrReader.Read();
				// The value is stored untrimmed, so spaces or line breaks around the text inside
				// the element become part of the setting.
				sVersion = xtrReader.ReadString();
			}

			if ( xtrReader.Name == UPLOAD_DIRECTORY )
			{
				xtrReader.Read();
				sUploadDirectory = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_DIRECTORY )
			{
				xtrReader.Read();
				sDownloadDirectory = xtrReader.ReadString();
			}

			if ( xtrReader.Name == URL )
			{
				xtrReader.Read();
				sUrl = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOMAIN )
			{
				xtrReader.Read();
				sDomain = xtrReader.ReadString();
			}

			if ( xtrReader.Name == HOST )
			{
				xtrReader.Read();
				sHost = xtrReader.ReadString();
			}

			if ( xtrReader.Name == HOME_PAGE_TITLE )
			{
				xtrReader.Read();
				sHomePageTitle = xtrReader.ReadString();
			}

			if ( xtrReader.Name == LOGIN_PAGE_LINK )
			{
				xtrReader.Read();
				sLogInPageLink = xtrReader.ReadString();
			}

			if ( xtrReader.Name == LOGIN_PAGE_TITLE )
			{
				xtrReader.Read();
				sLogInPageTitle = xtrReader.ReadString();
			}

			if ( xtrReader.Name == LOGIN_FORM_NAME )
			{
				xtrReader.Read();
				sLogInFormName = xtrReader.ReadString();
			}

			if ( xtrReader.Name == USERNAME_EDITBOX )
			{
				xtrReader.Read();
				sUsernameEditBox = xtrReader.ReadString();
			}

			if ( xtrReader.Name == PASSWORD_EDITBOX )
			{
				xtrReader.Read();
				sPasswordEditBox = xtrReader.ReadString();
			}

			if ( xtrReader.Name == LOGIN_BUTTON )
			{
				xtrReader.Read();
				sLogInButton = xtrReader.ReadString();
			}

			if ( xtrReader.Name == MAIN_PAGE_TITLE )
			{
				xtrReader.Read();
				sMainPageTitle = xtrReader.ReadString();
			}

			if ( xtrReader.Name == NAVIGATION_FRAME_NAME )
			{
				xtrReader.Read();
				sNavigationFrameName = xtrReader.ReadString();
			}

			if ( xtrReader.Name == PROCESSING_CENTER_JAVASCRIPT )
			{
				xtrReader.Read();
				sProcessingCenterJavaScript = xtrReader.ReadString();
			}

			if ( xtrReader.Name == SUBMIT_CLAIMS_PAGE_JAVASCRIPT )
			{
				xtrReader.Read();
				sSubmitClaimsPageJavaScript = xtrReader.ReadString();
			}

			if ( xtrReader.Name == PROCESSING_CENTER_DIV_ID )
			{
				xtrReader.Read();
				sProcessingCenterDivId = xtrReader.ReadString();
			}

			if ( xtrReader.Name == SUBMIT_CLAIMS_PAGE_TEXT )
			{
				xtrReader.Read();
				sSubmitClaimsPageText = xtrReader.ReadString();
			}

			if ( xtrReader.Name == SELECT_PMS_MESSAGE )
			{
				xtrReader.Read();
				sSelectPmsMessage = xtrReader.ReadString();
			}

			if ( xtrReader.Name == SELECT_PMS_DROP_BOX )
			{
				xtrReader.Read();
				sSelectPmsDropBox = xtrReader.ReadString();
			}

			if ( xtrReader.Name == SELECT_PMS_OPTION )
			{
				xtrReader.Read();
				sSelectPmsOption = xtrReader.ReadString();
			}

			if ( xtrReader.Name == SELECT_PMS_SUBMIT_BUTTON )
			{
				xtrReader.Read();
				sSelectPmsSubmitButton = xtrReader.ReadString();
			}

			// UploadPageUrl is checked after the PMS keys, away from the other navigation keys;
			// since at most one check matches per call, this order does not change the result.
			if ( xtrReader.Name == UPLOAD_PAGE_URL )
			{
				xtrReader.Read();
				sUploadPageUrl = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DISPLAY_FRAME_NAME )
			{
				xtrReader.Read();
				sDisplayFrameName = xtrReader.ReadString();
			}

			if ( xtrReader.Name == BOTTOM_FRAME_NAME )
			{
				xtrReader.Read();
				sBottomFrameName = xtrReader.ReadString();
			}

			if ( xtrReader.Name == UPLOAD_PAGE_TITLE )
			{
				xtrReader.Read();
				sUploadPageTitle = xtrReader.ReadString();
			}

			if ( xtrReader.Name == UPLOAD_FILE_EDIT_BOX )
			{
				xtrReader.Read();
				sUploadFileEditBox = xtrReader.ReadString();
			}

			if ( xtrReader.Name == UPLOAD_FILE_BUTTON )
			{
				xtrReader.Read();
				sUploadFileButton = xtrReader.ReadString();
			}

			if ( xtrReader.Name == UPLOAD_SUCCESS_MESSAGE )
			{
				xtrReader.Read();
				sUploadSuccessMessage = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_PAGE_URL )
			{
				xtrReader.Read();
				sDownloadPageUrl = xtrReader.ReadString();
			}

			if ( xtrReader.Name == MESSAGE_CENTER_JAVASCRIPT )
			{
				xtrReader.Read();
				sMessageCenterJavaScript = xtrReader.ReadString();
			}

			if ( xtrReader.Name == AUDIT_REPORTS_PAGE_JAVASCRIPT )
			{
				xtrReader.Read();
				sAuditReportsPageJavaScript = xtrReader.ReadString();
			}

			if ( xtrReader.Name == MESSAGE_CENTER_DIV_ID )
			{
				xtrReader.Read();
				sMessageCenterDivId = xtrReader.ReadString();
			}

			if ( xtrReader.Name == AUDIT_REPORTS_TEXT )
			{
				xtrReader.Read();
				sAuditReportsText = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_PAGE_TITLE )
			{
				xtrReader.Read();
				sDownloadPageTitle = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_ROWS_PER_PAGE_EDITBOX )
			{
				xtrReader.Read();
				sDownloadRowsPerPageEditBox = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_ROWS_PER_PAGE_NUMBER )
			{
				xtrReader.Read();
				sDownloadRowsPerPageNumber = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_DATE_FROM_EDITBOX )
			{
				xtrReader.Read();
				sDownloadDateFromEditBox = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_DATE_THRU_EDITBOX )
			{
				xtrReader.Read();
				sDownloadDateThruEditBox = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_SET_DATES_BUTTON )
			{
				xtrReader.Read();
				sDownloadSetDatesButton = xtrReader.ReadString();
			}

			if ( xtrReader.Name == DOWNLOAD_VIEW_DELETED_FILES_BUTTON )
			{
				xtrReader.Read();
				sDownloadViewDeletedFilesButton = xtrReader.ReadString();
			}

			// This is the last check. An element whose name matches none of the constants falls
			// through every test and leaves all fields unchanged.
			if ( xtrReader.Name == BACK_BUTTON )
			{
				xtrReader.Read();
				sBackButton = xtrReader.ReadString();
			}
		}
    }
}
