using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using mshtml;
using SHDocVw;

namespace WebEcs
{
	/// <summary>
	/// Drives Internet Explorer: navigation, links, buttons, edit boxes and frames
	/// </summary>
	public class IeDriver
	{
		private const int PAGE_WAIT_SECONDS = 60;
		/// <summary>
		/// The field initializer starts an IE instance as soon as an IeDriver is constructed.
		/// </summary>
		public InternetExplorer ieBrowser = new InternetExplorer();
		private XmlTextWriter xtwCaptureLog;

		/// <summary>
		/// The links of one report file
		/// </summary>
		public class DownloadFileData
		{
			public string FileViewLink;
			public string FileDownloadLink;
			public string FileDeleteLink;
		}
		/// <summary>
		/// Shares the capture file of the Web ECS
		/// </summary>
		public void InitializeCaptureLog(XmlTextWriter xtwWriter)
		{
			xtwCaptureLog = xtwWriter;
		}
		/// <summary>
		/// Writes an element into the capture file
		/// </summary>
		public void WriteCaptureLogMessage(string sMessage, int iLevel)
		{
			// Nothing is written before a writer is shared or after it is closed, for example
			// after QuitWebAgent has ended the capture file.
			if (xtwCaptureLog == null || xtwCaptureLog.WriteState == WriteState.Closed)
				return;
			xtwCaptureLog.WriteStartElement("Driver");
			xtwCaptureLog.WriteAttributeString("Level", iLevel.ToString());
			xtwCaptureLog.WriteString(sMessage);
			xtwCaptureLog.WriteEndElement();
		}
		/// <summary>
		/// Waits, at most PAGE_WAIT_SECONDS, for IE to finish loading
		/// </summary>
		public void WaitForPage()
		{
			// This polls every 100 ms, up to 600 times (60 s). It returns without error even if IE
			// is still busy.
			for (int i = 0; i < PAGE_WAIT_SECONDS * 10 && ieBrowser.Busy; i++)
				Thread.Sleep(100);
		}
		/// <summary>
		/// Waits for the page that clicking an element loads, in the top window or in a frame
		/// </summary>
		public void WaitForPageForElementClick(string sUrl, IHTMLElement ihElement)
		{
			WriteCaptureLogMessage("Waiting for page after click, URL was " + sUrl, 0);
			WaitForPage();
		}
		/// <summary>
		/// Navigates IE to a URL
		/// </summary>
		public void NavigateToUrl(string sUrl, bool bWait)
		{
			WriteCaptureLogMessage("Navigating to " + sUrl, 0);
			// One null variable serves all four optional by-ref arguments of Navigate.
			object oEmpty = null;
			ieBrowser.Navigate(sUrl, ref oEmpty, ref oEmpty, ref oEmpty, ref oEmpty);
			if (bWait)
				WaitForPage();
		}
		/// <summary>
		/// Title of the page shown
		/// </summary>
		public string GetLocationName()
		{
			return ieBrowser.LocationName;
		}
		/// <summary>
		/// URL of the page shown
		/// </summary>
		public string GetLocationUrl()
		{
			return ieBrowser.LocationURL;
		}
		/// <summary>
		/// Goes back to the page before
		/// </summary>
		public void GoBack(bool bWait)
		{
			ieBrowser.GoBack();
			if (bWait)
				WaitForPage();
		}
		/// <summary>
		/// Document of the frame named sFrameName anywhere in the frame tree, null where none
		/// </summary>
		public IHTMLDocument2 GetDocument2FromFrame(string sFrameName)
		{
			return FindFrameDocument((IHTMLDocument2)ieBrowser.Document, sFrameName);
		}
		private IHTMLDocument2 FindFrameDocument(IHTMLDocument2 hd2Parent, string sFrameName)
		{
			// The search is depth first, in frame order. A frame whose name matches is returned
			// without searching inside it, so the first match in document order wins.
			FramesCollection fcFrames = hd2Parent.frames;
			for (int i = 0; i < fcFrames.length; i++)
			{
				object oIndex = i;
				IHTMLWindow2 hw2Frame = (IHTMLWindow2)fcFrames.item(ref oIndex);
				IHTMLDocument2 hd2Found = hw2Frame.name == sFrameName ? hw2Frame.document
					: FindFrameDocument(hw2Frame.document, sFrameName);
				if (hd2Found != null)
					return hd2Found;
			}
			return null;
		}
		/// <summary>
		/// Element with the tag whose attribute holds sValue (or whose text does, for "innerText"), null where none
		/// </summary>
		private IHTMLElement FindElement(IEnumerable ienElements, string sTag, string sAttribute, string sValue)
		{
			foreach (IHTMLElement ih in ienElements)
			{
				// For innerText, null reads as "" and the text is trimmed. Other attributes pass
				// through Convert.ToString, so a missing attribute reads as "".
				string sFound = sAttribute == "innerText" ? (ih.innerText ?? "").Trim() : Convert.ToString(ih.getAttribute(sAttribute, 0));
				// A null sTag matches any tag. Otherwise the comparison is exact, and MSHTML
				// reports tag names in upper case, such as "A" or "TD".
				if ((sTag == null || ih.tagName == sTag) && sFound == sValue)
					return ih;
			}
			return null;
		}
		/// <summary>
		/// The elements of the frames of the list, frame by frame; frames that are not there are passed over
		/// </summary>
		private ArrayList GetElementsInFrameList(ArrayList alFrameList)
		{
			ArrayList alElements = new ArrayList();
			// Frames are taken in list order, so FindElement returns the match from the earliest
			// listed frame that holds one.
			foreach (string sFrameName in alFrameList)
			{
				IHTMLDocument2 hd2 = GetDocument2FromFrame(sFrameName);
				if (hd2 != null)
					foreach (IHTMLElement ih in hd2.all)
						alElements.Add(ih);
			}
			return alElements;
		}
		/// <summary>
		/// Element named sName in the first frame of the list that holds it
		/// </summary>
		private IHTMLElement FindElementInFrameList(ArrayList alFrameList, string sName)
		{
			IHTMLElement ih = FindElement(GetElementsInFrameList(alFrameList), null, "name", sName);
			if (ih == null)
				throw new Exception("Element '" + sName + "' not found in frames " + string.Join(",", alFrameList.ToArray()));
			return ih;
		}
		private void ClickElement(IHTMLElement ih, bool bWait)
		{
			WriteCaptureLogMessage("Clicking " + ih.outerHTML, 0);
			// The URL is read before the click, because the click may start a navigation.
			string sUrl = GetLocationUrl();
			ih.click();
			if (bWait)
				WaitForPageForElementClick(sUrl, ih);
		}
		/// <summary>
		/// Clicks the link whose text is sText
		/// </summary>
		public bool ClickLink(string sText, bool bWait)
		{
			IHTMLElement ih = FindElement(((IHTMLDocument2)ieBrowser.Document).all, "A", "innerText", sText);
			if (ih == null)
				return false;
			ClickElement(ih, bWait);
			return true;
		}
		/// <summary>
		/// Clicks the link in a frame whose href is sHref
		/// </summary>
		public bool ClickLinkInFrame(string sFrameName, string sHref, bool bWait)
		{
			// The frame must be present, since its document is used without a null check.
			IHTMLElement ih = FindElement(GetDocument2FromFrame(sFrameName).all, "A", "href", sHref);
			if (ih == null)
				return false;
			ClickElement(ih, bWait);
			return true;
		}
		/// <summary>
		/// Sets the edit box named sName in the page
		/// </summary>
		public void SetEditBoxValue(string sName, string sValue)
		{
			// The element must exist, because the result of FindElement is used directly.
			FindElement(((IHTMLDocument2)ieBrowser.Document).all, null, "name", sName).setAttribute("value", sValue, 0);
		}
		/// <summary>
		/// Clicks the button named sName in the page
		/// </summary>
		public void ClickButton(string sName, bool bWait)
		{
			ClickElement(FindElement(((IHTMLDocument2)ieBrowser.Document).all, null, "name", sName), bWait);
		}
		/// <summary>
		/// True when a frame of the list shows sMessage
		/// </summary>
		public bool CheckFrameListForMessage(ArrayList alFrameList, string sMessage)
		{
			foreach (IHTMLElement ih in GetElementsInFrameList(alFrameList))
				if (ih.tagName == "BODY" && (ih.innerText ?? "").IndexOf(sMessage) >= 0)
					return true;
			return false;
		}
		/// <summary>
		/// Selects the option whose text is sOptionText in the drop box named sName
		/// </summary>
		public void SetDropBoxValueInFrameList(ArrayList alFrameList, string sName, string sOptionText, bool bWait)
		{
			IHTMLElement ihDropBox = FindElementInFrameList(alFrameList, sName);
			foreach (IHTMLElement ihOption in (IHTMLElementCollection)ihDropBox.all)
			{
				// The first OPTION whose trimmed text equals sOptionText wins.
				if (ihOption.tagName == "OPTION" && (ihOption.innerText ?? "").Trim() == sOptionText)
				{
					WriteCaptureLogMessage("Selecting option '" + sOptionText + "' of '" + sName + "'", 0);
					object oValue = ihOption.getAttribute("value", 0);
					// The option's value attribute is used, or its text when getAttribute gives
					// null.
					ihDropBox.setAttribute("value", oValue == null ? sOptionText : oValue, 0);
					return;
				}
			}
			throw new Exception("Option '" + sOptionText + "' not found in '" + sName + "'");
		}
		/// <summary>
		/// Clicks the button named sName in the frame list
		/// </summary>
		public void ClickButtonInFrameList(ArrayList alFrameList, string sName, bool bWait)
		{
			ClickElement(FindElementInFrameList(alFrameList, sName), bWait);
		}
		/// <summary>
		/// Sets the edit box named sName in the frame list
		/// </summary>
		public void SetEditBoxInFrameList(ArrayList alFrameList, string sName, string sValue)
		{
			FindElementInFrameList(alFrameList, sName).setAttribute("value", sValue, 0);
		}
		/// <summary>
		/// Clicks the edit box named sName in the frame list, which opens IE's file dialog, and sets its value
		/// </summary>
		public void ClickAndSetEditBoxInFrameList(ArrayList alFrameList, string sName, string sValue)
		{
			IHTMLElement ih = FindElementInFrameList(alFrameList, sName);
			ih.click();
			ih.setAttribute("value", sValue, 0);
		}
		/// <summary>
		/// Bold text of the table cell that holds sMessage
		/// </summary>
		public string GetBoldTextFromTableDataInFrameList(ArrayList alFrameList, string sMessage)
		{
			foreach (IHTMLElement ih in GetElementsInFrameList(alFrameList))
				if (ih.tagName == "TD" && (ih.innerText ?? "").IndexOf(sMessage) >= 0)
					foreach (IHTMLElement ihBold in (IHTMLElementCollection)ih.all)
						if (ihBold.tagName == "B" || ihBold.tagName == "STRONG")
							return (ihBold.innerText ?? "").Trim();
			return "";
		}
		/// <summary>
		/// For each table row whose first cell names a file and whose links read View, Download and Delete,
		/// puts the name and the links into htFileLinks
		/// </summary>
		public void GetFileNamesAndLinksFromMultiTableInFrameList(ArrayList alFrameList, Hashtable htFileLinks)
		{
			foreach (IHTMLElement ihRow in GetElementsInFrameList(alFrameList))
			{
				if (ihRow.tagName != "TR")
					continue;
				string sFileName = null;
				Hashtable htLinks = new Hashtable();
				// The .all collection includes descendants, so cells and links of nested rows
				// count toward the outer row too.
				foreach (IHTMLElement ih in (IHTMLElementCollection)ihRow.all)
				{
					if (ih.tagName == "TD" && sFileName == null)
						sFileName = (ih.innerText ?? "").Trim();
					if (ih.tagName == "A")
						htLinks[(ih.innerText ?? "").Trim()] = Convert.ToString(ih.getAttribute("href", 0));
				}
				// A row is taken only when it has all three links. Rows missing any of them are
				// skipped.
				if (sFileName == null || htLinks["View"] == null || htLinks["Download"] == null || htLinks["Delete"] == null)
					continue;
				DownloadFileData fdFile = new DownloadFileData();
				fdFile.FileViewLink = (string)htLinks["View"];
				fdFile.FileDownloadLink = (string)htLinks["Download"];
				fdFile.FileDeleteLink = (string)htLinks["Delete"];
				// A file name seen in two rows keeps the later row's links.
				htFileLinks[sFileName] = fdFile;
				WriteCaptureLogMessage("Found report file '" + sFileName + "'", 0);
			}
		}
		/// <summary>
		/// Writes the text of the page shown, sTrim's characters trimmed from both ends, to sFileName
		/// </summary>
		public void CreateTextFileFromDocumentTrimed(string sFileName, string sTrim)
		{
			IHTMLDocument2 hd2 = (IHTMLDocument2)ieBrowser.Document;
			// sTrim is a set of characters, not a string. For example, " \r\n" strips every space,
			// carriage return and line feed from both ends.
			File.WriteAllText(sFileName, (hd2.body.innerText ?? "").Trim(sTrim.ToCharArray()));
		}
	}
}
