// Stand-in for Internet Explorer: the SHDocVw and mshtml types and members that IeDriver calls, as a small
// managed browser. HTTP with cookies, HTML parsed by HtmlAgilityPack, scripts run by Jint, frames loaded by name.
// Navigation is synchronous, so IE is never busy; there are no dialogs, and an attachment is saved, with no
// dialog, into IE's "Default Download Directory".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Jint;
using Microsoft.Win32;
using mshtml;

namespace mshtml
{
	/// <summary>
	/// Unlike IE, whose lFlags chooses case sensitivity and whether the value comes back exactly as
	/// set, this stub ignores the flags argument.
	/// </summary>
	public interface IHTMLElementCollection : IEnumerable
	{
	}
	public interface FramesCollection
	{
		int length { get; }
		object item(ref object pvarIndex);
	}
	public interface IHTMLWindow2
	{
		string name { get; }
		IHTMLDocument2 document { get; }
	}
	public interface IHTMLDocument2
	{
		IHTMLElementCollection all { get; }
		IHTMLElement body { get; }
		FramesCollection frames { get; }
	}
	public interface IHTMLElement
	{
		string tagName { get; }
		string id { get; }
		string innerText { get; }
		string outerHTML { get; }
		object children { get; }
		object all { get; }
		object getAttribute(string strAttributeName, int lFlags);
		void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
		void click();
	}
}

namespace SHDocVw
{
	public delegate void DWebBrowserEvents2_OnQuitEventHandler();

	public class ElementCollection : List<object>, IHTMLElementCollection
	{
		public ElementCollection(IEnumerable<HtmlNode> ienNodes, HtmlWindow hwWindow)
		{
			foreach (HtmlNode hnNode in ienNodes)
				if (hnNode.NodeType == HtmlNodeType.Element)
					Add(new HtmlElement(hnNode, hwWindow));
		}
	}

	public class HtmlElement : IHTMLElement
	{
		private HtmlNode hnNode;
		private HtmlWindow hwWindow;

		public HtmlElement(HtmlNode hnNode, HtmlWindow hwWindow)
		{
			this.hnNode = hnNode;
			this.hwWindow = hwWindow;
		}
		public string tagName { get { return hnNode.Name.ToUpper(); } }
		// as through IE's COM interface, an empty id or text comes back null
		public string id { get { return hnNode.GetAttributeValue("id", null); } }
		public string innerText
		{
			get
			{
				string sText = HtmlEntity.DeEntitize(hnNode.InnerText);
				return sText == "" ? null : sText;
			}
		}
		public string outerHTML { get { return hnNode.OuterHtml; } }
		public object children { get { return new ElementCollection(hnNode.ChildNodes, hwWindow); } }
		public object all { get { return new ElementCollection(hnNode.Descendants(), hwWindow); } }
		public object getAttribute(string sName, int iFlags)
		{
			string sValue = hnNode.GetAttributeValue(sName, null);
			return sName == "href" && sValue != null && !sValue.StartsWith("javascript:") ? hwWindow.Resolve(sValue) : sValue;
		}
		public void setAttribute(string sName, object oValue, int iFlags)
		{
			hnNode.SetAttributeValue(sName, Convert.ToString(oValue));
		}
		public void click()
		{
			hwWindow.Click(hnNode);
		}
	}

	public class HtmlDocument2 : IHTMLDocument2
	{
		private HtmlWindow hwWindow;
		private HtmlNode hnRoot;

		public HtmlDocument2(HtmlWindow hwWindow, HtmlNode hnRoot)
		{
			this.hwWindow = hwWindow;
			this.hnRoot = hnRoot;
		}
		public IHTMLElementCollection all { get { return new ElementCollection(hnRoot.Descendants(), hwWindow); } }
		public IHTMLElement body
		{
			get
			{
				HtmlNode hnBody = hnRoot.Descendants("body").FirstOrDefault();
				return hnBody == null ? null : new HtmlElement(hnBody, hwWindow);
			}
		}
		public FramesCollection frames { get { return hwWindow; } }
		public string title
		{
			get
			{
				HtmlNode hnTitle = hnRoot.Descendants("title").FirstOrDefault();
				return hnTitle == null ? hwWindow.sUrl : HtmlEntity.DeEntitize(hnTitle.InnerText).Trim();
			}
		}
	}

	/// <summary>
	/// A window or frame: its URL, document, frames and script engine, where top, parent and frames['name'] are windows
	/// whose location navigates
	/// </summary>
	public class HtmlWindow : IHTMLWindow2, FramesCollection
	{
		private InternetExplorer ieBrowser;
		private HtmlWindow hwParent;
		private List<HtmlWindow> alFrames = new List<HtmlWindow>();
		private Engine jsEngine;
		internal string sUrl = "about:blank";
		internal HtmlDocument2 hdDocument;

		public HtmlWindow(InternetExplorer ieBrowser, HtmlWindow hwParent, string sName)
		{
			this.ieBrowser = ieBrowser;
			this.hwParent = hwParent;
			name = sName;
		}
		public string name { get; set; }
		public IHTMLDocument2 document { get { return hdDocument; } }
		public HtmlWindow top { get { return hwParent == null ? this : hwParent.top; } }
		public HtmlWindow parent { get { return hwParent ?? this; } }
		public HtmlWindow frames { get { return this; } }
		public HtmlWindow this[string sName] { get { return alFrames.Find(hw => hw.name == sName); } }
		public int length { get { return alFrames.Count; } }
		/// <summary>
		/// The index is cast to int, so a frame name makes the cast throw here, whereas IE's item
		/// also accepts a frame name.
		/// </summary>
		public object item(ref object oIndex)
		{
			return alFrames[(int)oIndex];
		}
		public string location
		{
			get { return sUrl; }
			set { ieBrowser.Load(hwParent == null ? null : this, Resolve(value), null, null); }
		}
		internal bool IsTop { get { return hwParent == null; } }
		internal string Resolve(string sHref)
		{
			return new Uri(new Uri(sUrl), sHref).AbsoluteUri;
		}
		internal HtmlWindow Find(string sName)
		{
			foreach (HtmlWindow hwFrame in alFrames)
			{
				HtmlWindow hwFound = hwFrame.name == sName ? hwFrame : hwFrame.Find(sName);
				if (hwFound != null)
					return hwFound;
			}
			return null;
		}
		internal void Show(string sUrl, string sHtml)
		{
			this.sUrl = sUrl;
			alFrames.Clear();
			HtmlDocument hdHtml = new HtmlDocument();
			hdHtml.LoadHtml(sHtml);
			hdDocument = new HtmlDocument2(this, hdHtml.DocumentNode);
			// The script engine is given only window, top, parent and frames, so any script that
			// reads document or other IE globals fails here where IE would run it.
			jsEngine = new Engine().SetValue("window", this).SetValue("top", top).SetValue("parent", parent).SetValue("frames", this);
			foreach (HtmlNode hnScript in hdHtml.DocumentNode.Descendants("script"))
				jsEngine.Execute(hnScript.InnerText);
			foreach (HtmlNode hnFrame in hdHtml.DocumentNode.Descendants().Where(hn => hn.Name == "frame" || hn.Name == "iframe"))
			{
				HtmlWindow hwFrame = new HtmlWindow(ieBrowser, this, hnFrame.GetAttributeValue("name", ""));
				alFrames.Add(hwFrame);
				ieBrowser.Load(hwFrame, Resolve(hnFrame.GetAttributeValue("src", "about:blank")), null, null);
			}
		}
		/// <summary>
		/// Runs the element's onclick; a link follows its href, a submit button submits its form
		/// </summary>
		internal void Click(HtmlNode hnNode)
		{
			string sOnClick = hnNode.GetAttributeValue("onclick", null);
			if (sOnClick != null)
				jsEngine.Execute(sOnClick);
			string sHref = hnNode.Name == "a" ? hnNode.GetAttributeValue("href", null) : null;
			if (sHref != null && sHref.StartsWith("javascript:"))
				jsEngine.Execute(sHref.Substring("javascript:".Length));
			else if (sHref != null)
				ieBrowser.Load(Target(hnNode), Resolve(sHref), null, null);
			HtmlNode hnForm = hnNode.Ancestors("form").FirstOrDefault();
			string sType = hnNode.GetAttributeValue("type", "submit").ToLower();
			if (hnForm != null && (hnNode.Name == "button" || hnNode.Name == "input" && (sType == "submit" || sType == "image")))
				Submit(hnForm, hnNode);
		}
		private HtmlWindow Target(HtmlNode hnNode)
		{
			string sTarget = hnNode.GetAttributeValue("target", "");
			if (sTarget == "_top")
				return null;
			HtmlWindow hwTarget = sTarget == "" ? this : top.Find(sTarget) ?? this;
			return hwTarget.IsTop ? null : hwTarget;
		}
		private void Submit(HtmlNode hnForm, HtmlNode hnButton)
		{
			bool bMultipart = hnForm.GetAttributeValue("enctype", "").ToLower() == "multipart/form-data";
			string sBoundary = "----IeStandIn" + DateTime.Now.Ticks;
			StringBuilder sbQuery = new StringBuilder();
			MemoryStream msBody = new MemoryStream();
			foreach (HtmlNode hn in hnForm.Descendants())
			{
				string sName = hn.GetAttributeValue("name", "");
				string sType = hn.GetAttributeValue("type", "text").ToLower();
				if (sName == "" || hn.Name != "input" && hn.Name != "select" && hn.Name != "textarea"
					|| (sType == "submit" || sType == "button" || sType == "image" || sType == "reset") && hn != hnButton)
					continue;
				string sValue = hn.Name == "textarea" ? HtmlEntity.DeEntitize(hn.InnerText) : hn.GetAttributeValue("value", null);
				if (hn.Name == "select" && sValue == null)
				{
					HtmlNode hnOption = hn.Descendants("option").OrderBy(hno => hno.Attributes["selected"] == null).FirstOrDefault();
					sValue = hnOption == null ? "" : hnOption.GetAttributeValue("value", hnOption.InnerText.Trim());
				}
				sValue = sValue ?? "";
				bool bFile = sType == "file" && hn.Name == "input";
				if (!bMultipart)
				{
					sbQuery.Append((sbQuery.Length == 0 ? "" : "&") + Uri.EscapeDataString(sName) + "=" + Uri.EscapeDataString(bFile ? Path.GetFileName(sValue) : sValue));
					continue;
				}
				byte[] abHead = Encoding.UTF8.GetBytes("--" + sBoundary + "\r\nContent-Disposition: form-data; name=\"" + sName + "\""
					+ (bFile ? "; filename=\"" + Path.GetFileName(sValue) + "\"\r\nContent-Type: application/octet-stream" : "") + "\r\n\r\n");
				byte[] abValue = bFile ? (sValue == "" ? new byte[0] : File.ReadAllBytes(sValue)) : Encoding.UTF8.GetBytes(sValue);
				msBody.Write(abHead, 0, abHead.Length);
				msBody.Write(abValue, 0, abValue.Length);
				msBody.Write(new byte[] { 13, 10 }, 0, 2);
			}
			string sAction = Resolve(hnForm.GetAttributeValue("action", sUrl));
			if (bMultipart)
			{
				byte[] abEnd = Encoding.UTF8.GetBytes("--" + sBoundary + "--\r\n");
				msBody.Write(abEnd, 0, abEnd.Length);
				ieBrowser.Load(Target(hnForm), sAction, msBody.ToArray(), "multipart/form-data; boundary=" + sBoundary);
			}
			else if (hnForm.GetAttributeValue("method", "get").ToLower() == "post")
				ieBrowser.Load(Target(hnForm), sAction, Encoding.UTF8.GetBytes(sbQuery.ToString()), "application/x-www-form-urlencoded");
			else
				ieBrowser.Load(Target(hnForm), sAction.Split('?')[0] + "?" + sbQuery, null, null);
		}
	}

	public class InternetExplorer
	{
		private const string CANNOT_DISPLAY_PAGE = "<html><head><title>Internet Explorer cannot display the webpage</title></head>"
			+ "<body>Internet Explorer cannot display the webpage</body></html>";
		private CookieContainer ccCookies = new CookieContainer();
		private HtmlWindow hwTop;
		private Stack<HtmlWindow> stBack = new Stack<HtmlWindow>();

		static InternetExplorer()
		{
			HtmlNode.ElementsFlags.Remove("form");
			HtmlNode.ElementsFlags.Remove("option");
		}
		/// <summary>
		/// This stub never raises OnQuit, while IE raises it when the browser quits.
		/// </summary>
		public event DWebBrowserEvents2_OnQuitEventHandler OnQuit;
		/// <summary>
		/// Only stored; no window is shown or hidden, unlike IE, where setting Visible shows or
		/// hides its window.
		/// </summary>
		public bool Visible { get; set; }
		public bool Busy { get { return false; } }
		public object Document { get { return hwTop == null ? null : hwTop.hdDocument; } }
		public string LocationName { get { return hwTop == null ? "" : hwTop.hdDocument.title; } }
		public string LocationURL { get { return hwTop == null ? "" : hwTop.sUrl; } }
		/// <summary>
		/// Flags, TargetFrameName, PostData and Headers are ignored, so every Navigate is a plain
		/// GET into a new top window, while IE honours them.
		/// </summary>
		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			Load(null, URL, null, null);
		}
		public void GoBack()
		{
			if (stBack.Count > 0)
				hwTop = stBack.Pop();
		}
		/// <summary>
		/// Loads sUrl into a frame, or, where hwTarget is null, into a new top window; an attachment is saved instead
		/// </summary>
		internal void Load(HtmlWindow hwTarget, string sUrl, byte[] abData, string sContentType)
		{
			string sHtml;
			try
			{
				HttpWebRequest hwrRequest = (HttpWebRequest)WebRequest.Create(sUrl);
				hwrRequest.CookieContainer = ccCookies;
				if (abData != null)
				{
					hwrRequest.Method = "POST";
					hwrRequest.ContentType = sContentType;
					using (Stream stRequest = hwrRequest.GetRequestStream())
						stRequest.Write(abData, 0, abData.Length);
				}
				HttpWebResponse hwrResponse;
				try
				{
					hwrResponse = (HttpWebResponse)hwrRequest.GetResponse();
				}
				catch (WebException we) when (we.Response != null)
				{
					hwrResponse = (HttpWebResponse)we.Response;
				}
				using (hwrResponse)
				{
					string sDisposition = hwrResponse.Headers["Content-Disposition"] ?? "";
					if (sDisposition.StartsWith("attachment"))
					{
						string sFolder = Convert.ToString(Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer\\Main", "Default Download Directory", ""));
						string sFile = Regex.Match(sDisposition, "filename=\"?([^\";]+)").Groups[1].Value;
						using (FileStream fsFile = File.Create(Path.Combine(sFolder, Path.GetFileName(sFile))))
							hwrResponse.GetResponseStream().CopyTo(fsFile);
						return;
					}
					sHtml = new StreamReader(hwrResponse.GetResponseStream()).ReadToEnd();
					if (hwrResponse.ContentType.StartsWith("text/plain"))
						sHtml = "<html><body><pre>" + WebUtility.HtmlEncode(sHtml) + "</pre></body></html>";
				}
			}
			catch (WebException)
			{
				sHtml = CANNOT_DISPLAY_PAGE;
			}
			if (hwTarget == null)
			{
				if (hwTop != null)
					stBack.Push(hwTop);
				hwTarget = hwTop = new HtmlWindow(this, null, "");
			}
			hwTarget.Show(sUrl, sHtml);
		}
	}
}
