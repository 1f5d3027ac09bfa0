// Stand-in for the Claimsnet website: an HTTP server on 127.0.0.1 whose pages carry the titles, names, texts,
// hrefs and div ids of WebScript's defaults. Claim files uploaded are stored in DATA_FOLDER/Claims under their
// tracking numbers; the report files of DATA_FOLDER are listed in the Message Center, deleted ones move to
// DATA_FOLDER/Deleted.  Usage: mono ClaimsnetSite.exe PORT DATA_FOLDER USERNAME PASSWORD
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ClaimsnetSite
{
	public class ClaimsnetSite
	{
		private const string SERVICES_TITLE = "Claimsnet.com Services";
		private static readonly Encoding LATIN1 = Encoding.GetEncoding(28591);
		private string sDataFolder, sUsername, sPassword;
		private string sSession = Guid.NewGuid().ToString("N");
		private HttpListener hlListener = new HttpListener();

		static void Main(string[] args)
		{
			new ClaimsnetSite(int.Parse(args[0]), args[1], args[2], args[3]);
			Console.WriteLine("Claimsnet website stand-in at http://127.0.0.1:" + args[0] + "/services/");
			Thread.Sleep(Timeout.Infinite);
		}
		public ClaimsnetSite(int iPort, string sDataFolder, string sUsername, string sPassword)
		{
			this.sDataFolder = sDataFolder;
			this.sUsername = sUsername;
			this.sPassword = sPassword;
			Directory.CreateDirectory(Path.Combine(sDataFolder, "Claims"));
			Directory.CreateDirectory(Path.Combine(sDataFolder, "Deleted"));
			hlListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
			hlListener.Start();
			Thread thServe = new Thread(new ThreadStart(Serve));
			thServe.IsBackground = true;
			thServe.Start();
		}
		private void Serve()
		{
			while (true)
			{
				HttpListenerContext hlcContext = hlListener.GetContext();
				try
				{
					Answer(hlcContext.Request, hlcContext.Response);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					hlcContext.Response.StatusCode = 500;
				}
				hlcContext.Response.Close();
			}
		}
		private static string Page(string sTitle, string sBody)
		{
			return "<html><head><title>" + sTitle + "</title></head><body>" + sBody + "</body></html>";
		}
		private static string Frameset(string sFrames)
		{
			return "<html><head><title>" + SERVICES_TITLE + "</title></head><frameset>" + sFrames + "</frameset></html>";
		}
		private void Answer(HttpListenerRequest hlrRequest, HttpListenerResponse hlrResponse)
		{
			NameValueCollection nvcFields = ReadFields(hlrRequest);
			string sPath = hlrRequest.Url.AbsolutePath.ToLower();
			Cookie cSession = hlrRequest.Cookies["session"];
			string sPage = Page(SERVICES_TITLE, "<form name=\"frmDefault\" method=\"post\" action=\"/services/login.asp\">"
				+ "User name <input type=\"text\" name=\"UserName\"> Password <input type=\"password\" name=\"Password\">"
				+ " <input type=\"submit\" name=\"submit\" value=\"Log In\"></form>");
			if (sPath == "/services/")
				sPage = Page("Claimsnet.com - Home", "<img src=\"/images/logo.gif\" alt=\"Claimsnet.com\"><a href=\"/services/login.asp\">Log In</a>");
			else if (sPath == "/services/login.asp" && nvcFields["UserName"] == sUsername && nvcFields["Password"] == sPassword)
			{
				hlrResponse.AppendHeader("Set-Cookie", "session=" + sSession + "; path=/");
				sPage = Frameset("<frame name=\"navigation\" src=\"/services/navigation.asp\">"
					+ "<frame name=\"display\" src=\"/services/display.asp?bottom=splash.asp\">");
			}
			else if (cSession == null || cSession.Value != sSession)
				Console.WriteLine("Log-in page for " + sPath);
			else if (sPath == "/services/navigation.asp")
				sPage = Page(SERVICES_TITLE, "<script>function selectTab(sTab) {} function LockLinkIE4(sClass, sId) {}"
					+ " function GoTo(sUrl) { top.frames['display'].location = sUrl; }</script><div class=\"NavTabs\">"
					+ "<a href=\"javascript:selectTab('Tab_Processing_Center_d');GoTo('/services/display.asp?bottom=pc/splash.asp');\">Processing Center</a>"
					+ "<div id=\"Tab_Processing_Center_Links\"><table><tbody><tr><td class=\"NavSpacer\"></td><td onclick=\"javascript:LockLinkIE4('NavSubLinkLocked','k1');"
					+ "GoTo('/services/pc/claims/check_claims.asp?PracticeType=H','100')\">Professional Claims</td></tr></tbody></table></div>"
					+ "<a href=\"javascript:selectTab('Tab_Message_Center_d');GoTo('/services/display.asp?bottom=mc/splash.asp');\">Message Center</a>"
					+ "<div id=\"Tab_Message_Center_Links\"><table><tbody><tr><td onclick=\"javascript:LockLinkIE4('NavLinkLocked','l2');"
					+ "GoTo('/services/display.asp?bottom=%2Fservices%2Fmc%2FMessageCenter%2Easp%3FintMsgType%3D1%26title%3DA%26Init%3DTrue','100')\">"
					+ "Audit Reports</td></tr></tbody></table></div></div>");
			else if (sPath == "/services/display.asp")
				sPage = Frameset("<frame name=\"bottom\" src=\"" + nvcFields["bottom"] + "\">");
			else if (sPath.EndsWith("splash.asp"))
				sPage = Page(SERVICES_TITLE, "Welcome to Claimsnet.com");
			else if (sPath == "/services/pc/claims/check_claims.asp")
				sPage = Page(SERVICES_TITLE, "<form method=\"post\" action=\"claim_upload.asp\">Select Your Practice Management System"
					+ " <select name=\"PMSChoice\"><option value=\"\"></option><option value=\"0\">UNKNOWN (PMS NOT FOUND) (0)</option></select>"
					+ " <input type=\"submit\" name=\"btnSubmit\" value=\"Submit\"></form>");
			else if (sPath == "/services/pc/claims/claim_upload.asp")
				sPage = Page(SERVICES_TITLE, StoreClaimFile(nvcFields) + "<form method=\"post\" enctype=\"multipart/form-data\" action=\"claim_upload.asp\">"
					+ "<input type=\"file\" name=\"trxfile\"> <input type=\"submit\" name=\"btnSubmit\" value=\"Upload\"></form>");
			else if (sPath == "/services/mc/messagecenter.asp")
				sPage = MessageCenter(nvcFields);
			else if (sPath == "/services/mc/report.asp")
			{
				string sFile = FindReport(nvcFields["deleted"] == "1", nvcFields["file"]);
				if (sFile == null)
				{
					hlrResponse.StatusCode = 404;
					sPage = Page("Not Found", "No such report file");
				}
				else
				{
					if (nvcFields["download"] == "1")
						hlrResponse.AppendHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(sFile) + "\"");
					hlrResponse.ContentType = nvcFields["download"] == "1" ? "application/octet-stream" : "text/plain";
					byte[] abFile = File.ReadAllBytes(sFile);
					hlrResponse.OutputStream.Write(abFile, 0, abFile.Length);
					return;
				}
			}
			byte[] abPage = Encoding.UTF8.GetBytes(sPage);
			hlrResponse.ContentType = "text/html; charset=utf-8";
			hlrResponse.OutputStream.Write(abPage, 0, abPage.Length);
		}
		/// <summary>
		/// Stores an uploaded claim file under a new tracking number, and says so
		/// </summary>
		private string StoreClaimFile(NameValueCollection nvcFields)
		{
			if (string.IsNullOrEmpty(nvcFields["trxfile.filename"]))
				return "";
			string sClaims = Path.Combine(sDataFolder, "Claims");
			string sTrackingNumber = (1001 + Directory.GetFiles(sClaims).Length).ToString();
			File.WriteAllBytes(Path.Combine(sClaims, sTrackingNumber), LATIN1.GetBytes(nvcFields["trxfile"]));
			Console.WriteLine("Claim file '" + nvcFields["trxfile.filename"] + "' stored as " + sTrackingNumber);
			return "<table><tr><td><img src=\"/images/check.gif\"></td><td>We have received your claim file and it is being processed."
				+ " Your tracking number is <b>" + sTrackingNumber + "</b></td></tr></table>";
		}
		/// <summary>
		/// Report file of the data folder, or of its deleted reports, named sName; null where none
		/// </summary>
		private string FindReport(bool bDeleted, string sName)
		{
			return Directory.GetFiles(bDeleted ? Path.Combine(sDataFolder, "Deleted") : sDataFolder)
				.FirstOrDefault(sFile => Path.GetFileName(sFile) == sName);
		}
		/// <summary>
		/// Lists the report files, or the deleted ones, dated in the range, with their View, Download and Delete links
		/// </summary>
		private string MessageCenter(NameValueCollection nvcFields)
		{
			string sDelete = FindReport(false, nvcFields["delete"]);
			if (sDelete != null)
				File.Move(sDelete, Path.Combine(sDataFolder, "Deleted", Path.GetFileName(sDelete)));
			bool bDeleted = nvcFields["deleted"] == "1" || nvcFields["button1"] != null;
			int iRows;
			if (!int.TryParse(nvcFields["txtPageRows"], out iRows))
				iRows = 10;
			DateTime dtFrom, dtThru;
			if (!DateTime.TryParseExact(nvcFields["dtmDateFrom"], "MM/dd/yyyy", null, 0, out dtFrom))
				dtFrom = DateTime.MinValue;
			if (!DateTime.TryParseExact(nvcFields["dtmDateThru"], "MM/dd/yyyy", null, 0, out dtThru))
				dtThru = DateTime.MaxValue.AddDays(-1);
			StringBuilder sbRows = new StringBuilder();
			foreach (string sFile in Directory.GetFiles(bDeleted ? Path.Combine(sDataFolder, "Deleted") : sDataFolder)
				.Where(sFile => File.GetLastWriteTime(sFile) >= dtFrom && File.GetLastWriteTime(sFile) < dtThru.AddDays(1)).Take(iRows))
			{
				string sName = Path.GetFileName(sFile);
				string sLink = "/services/mc/report.asp?deleted=" + (bDeleted ? "1" : "0") + "&file=" + Uri.EscapeDataString(sName);
				sbRows.Append("<tr><td>" + WebUtility.HtmlEncode(sName) + "</td><td><a href=\"" + sLink + "\">View</a></td><td><a href=\""
					+ sLink + "&download=1\">Download</a></td><td><a href=\"/services/display.asp?bottom="
					+ Uri.EscapeDataString("/services/mc/MessageCenter.asp?delete=" + Uri.EscapeDataString(sName)) + "\">Delete</a></td></tr>");
			}
			return Page("Message Center", "<form method=\"post\" action=\"/services/mc/MessageCenter.asp\">"
				+ "<input type=\"hidden\" name=\"deleted\" value=\"" + (bDeleted ? "1" : "0") + "\">"
				+ "Rows/page <input type=\"text\" name=\"txtPageRows\" value=\"" + iRows + "\">"
				+ " From <input type=\"text\" name=\"dtmDateFrom\"> Thru <input type=\"text\" name=\"dtmDateThru\">"
				+ " <input type=\"submit\" name=\"button6\" value=\"Set Dates\"> <input type=\"submit\" name=\"button1\" value=\"View Deleted Files\">"
				+ "</form><table><tr><td><a href=\"/services/mc/MessageCenter.asp\"><img src=\"/images/refresh.gif\" alt=\"Refresh\"></a></td></tr>" + sbRows + "</table>");
		}
		/// <summary>
		/// Query and form fields; a file's content is read as Latin-1 text, its name stands under "name.filename"
		/// </summary>
		private static NameValueCollection ReadFields(HttpListenerRequest hlrRequest)
		{
			NameValueCollection nvcFields = new NameValueCollection(hlrRequest.QueryString);
			if (!hlrRequest.HasEntityBody)
				return nvcFields;
			MemoryStream msBody = new MemoryStream();
			hlrRequest.InputStream.CopyTo(msBody);
			string sBody = LATIN1.GetString(msBody.ToArray());
			string sContentType = hlrRequest.ContentType ?? "";
			if (!sContentType.StartsWith("multipart/form-data"))
			{
				foreach (string sPair in sBody.Split('&').Where(sPair => sPair.Contains("=")))
					nvcFields[Uri.UnescapeDataString(sPair.Split('=')[0].Replace('+', ' '))] = Uri.UnescapeDataString(sPair.Split('=')[1].Replace('+', ' '));
				return nvcFields;
			}
			string sBoundary = "--" + sContentType.Substring(sContentType.IndexOf("boundary=") + 9);
			foreach (string sPart in sBody.Split(new string[] { sBoundary }, StringSplitOptions.None))
			{
				int iHead = sPart.IndexOf("\r\n\r\n");
				if (iHead < 0)
					continue;
				Match mName = Regex.Match(sPart.Substring(0, iHead), "name=\"([^\"]*)\"(; filename=\"([^\"]*)\")?");
				nvcFields[mName.Groups[1].Value] = sPart.Substring(iHead + 4, sPart.Length - iHead - 6);
				if (mName.Groups[3].Success)
					nvcFields[mName.Groups[1].Value + ".filename"] = mName.Groups[3].Value;
			}
			return nvcFields;
		}
	}
}
