/*
 * Each test runs Claimsnet.exe under mono in a fresh temporary working folder and then checks the
 * files, logs and registry values it leaves behind. The constructor reserves a loopback port and
 * writes the script file that points the agent at that port. RunAgent starts a ClaimsnetSite on
 * that port with fixed credentials, writes the startup file and runs the agent. RunDownload seeds
 * report files and asserts on what lands in the download folder. Dispose deletes the whole folder,
 * so no files carry over from one test to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace WebEcs.Tests
{
	/// <summary>
	/// Runs Claimsnet.exe, as the README starts it, against the website stand-in
	/// </summary>
	public class ClaimsnetTests : IDisposable
	{
		/// <summary>
		/// On Windows, Path.Combine returns a rooted second path such as this one unchanged; where
		/// "c:\\" is not a root, the name stays inside sFolder.
		/// </summary>
		private const string ACTIVITY_FILE = "c:\\norrimex\\ecs\\WebEcsActivity.txt";
		private const string IE_KEY = "SOFTWARE\\Microsoft\\Internet Explorer";
		private string sFolder = Path.Combine(Path.GetTempPath(), "claimsnet-" + Guid.NewGuid().ToString("N"));
		private int iPort;

		public ClaimsnetTests()
		{
			// Port 0 makes the OS pick a free port, and stopping the listener releases it so the
			// site can bind it later.
			TcpListener tlFree = new TcpListener(IPAddress.Loopback, 0);
			tlFree.Start();
			iPort = ((IPEndPoint)tlFree.LocalEndpoint).Port;
			tlFree.Stop();
			Directory.CreateDirectory(Path.Combine(sFolder, "up"));
			Directory.CreateDirectory(Path.Combine(sFolder, "site", "Deleted"));
			File.WriteAllText(Path.Combine(sFolder, "c:\\norrimex\\ecs\\Claimsnet\\ClaimsnetScript.ccs"), "<ClaimsnetScript><Url>http://127.0.0.1:"
				+ iPort + "/services/</Url><UploadDirectory>up/</UploadDirectory><DownloadDirectory>down/</DownloadDirectory></ClaimsnetScript>");
		}
		public void Dispose()
		{
			Directory.Delete(sFolder, true);
		}
		private string Read(string sFile)
		{
			return File.ReadAllText(Path.Combine(sFolder, sFile));
		}
		private void RunAgent(string sPassword, string sStartup)
		{
			// Credentials are always "user"/"secret", so passing any other password to RunAgent
			// makes the agent's login fail.
			new ClaimsnetSite.ClaimsnetSite(iPort, Path.Combine(sFolder, "site"), "user", "secret");
			File.WriteAllText(Path.Combine(sFolder, "c:\\norrimex\\ecs\\WebEcsStartup.ccs"),
				"<WebEcsStartup><Username>user</Username><Password>" + sPassword + "</Password>" + sStartup + "</WebEcsStartup>");
			// 300000 ms gives the agent five minutes before the assertion in RunClaimsnet fails.
			RunClaimsnet(300000);
		}
		private void RunClaimsnet(int iMilliseconds)
		{
			ProcessStartInfo psiAgent = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Claimsnet.exe") + "\"");
			psiAgent.WorkingDirectory = sFolder;
			psiAgent.UseShellExecute = false;
			// WaitForExit returns false on timeout, which fails the test but leaves the process
			// running.
			Assert.True(Process.Start(psiAgent).WaitForExit(iMilliseconds));
		}
		private void RunDownload()
		{
			File.WriteAllText(Path.Combine(sFolder, "site", "a.txt"), "report a");
			File.WriteAllText(Path.Combine(sFolder, "site", "b.txt"), "report b");
			File.WriteAllText(Path.Combine(sFolder, "site", "..."), "odd name");
			File.WriteAllText(Path.Combine(sFolder, "site", "empty.txt"), "");
			File.WriteAllText(Path.Combine(sFolder, "site", "Deleted", "gone.txt"), "report gone");
			File.WriteAllText(Path.Combine(sFolder, "site", "old.txt"), "report old");
			// With the range from yesterday through today, old.txt, dated 30 days back, falls
			// outside it and must not be downloaded.
			File.SetLastWriteTime(Path.Combine(sFolder, "site", "old.txt"), DateTime.Today.AddDays(-30));
			RunAgent("secret", "<TransmitMode>2</TransmitMode><FileType>txt</FileType><DownloadFrom>"
				+ DateTime.Today.AddDays(-1).ToString("MM/dd/yyyy") + "</DownloadFrom><DownloadThru>" + DateTime.Today.ToString("MM/dd/yyyy") + "</DownloadThru>");
			// The expected names omit old.txt and "...", and they include gone.txt, which sits in
			// the Deleted folder.
			Assert.Equal(new[] { "a.txt", "b.txt", "empty.txt", "gone.txt" }, Directory.GetFiles(Path.Combine(sFolder, "down")).Select(Path.GetFileName).OrderBy(s => s));
			Assert.Equal("report a", Read("down/a.txt"));
			Assert.Equal("report gone", Read("down/gone.txt"));
		}

		[Fact]
		public void UnreachableUrlIsLoggedAndTheAgentEnds()
		{
			// No site is started and no startup file is written, so nothing listens on iPort; the
			// agent gets 60 s to give up.
			RunClaimsnet(60000);
			Assert.Contains("could not be retrieved", Read(ACTIVITY_FILE));
			Assert.Equal("WebEcsCapture", XDocument.Parse(Read("c:\\norrimex\\ecs\\WebEcsCapture.xml")).Root.Name);
			// "down/" is the DownloadDirectory from the script file the constructor wrote.
			Assert.Equal("down/", Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer\\Main", "Default Download Directory", null));
			Assert.Equal(2, Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claimsnet.com\\www", "*", null));
			Assert.Equal("no", Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer\\New Windows", "PopupMgr", null));
		}

		[Fact]
		public void UploadsEachClaimFileAndWritesItsTrackingNumber()
		{
			File.WriteAllText(Path.Combine(sFolder, "up", "a.clm"), "claim a");
			File.WriteAllText(Path.Combine(sFolder, "up", "b.clm"), "claim b");
			File.WriteAllText(Path.Combine(sFolder, "site", "report.txt"), "report");
			RunAgent("secret", "<TransmitMode>0</TransmitMode>");
			Assert.Empty(Directory.GetFiles(Path.Combine(sFolder, "up")));
			// The claims are read back by tracking number and sorted by content, so the test
			// passes whichever claim received 1001.
			Assert.Equal(new[] { "claim a", "claim b" }, new[] { "1001", "1002" }.Select(s => Read("site/Claims/" + s)).OrderBy(s => s));
			Assert.Equal("TrackingNumber=1001" + Environment.NewLine + "TrackingNumber=1002" + Environment.NewLine, Read("c:\\norrimex\\ecs\\WebEcsStatus.txt"));
			// transmit mode 0 with no file type only sends
			Assert.True(File.Exists(Path.Combine(sFolder, "site", "report.txt")));
			Assert.Empty(Directory.GetFiles(Path.Combine(sFolder, "down")));
		}

		[Fact]
		public void WrongPasswordUploadsNothing()
		{
			File.WriteAllText(Path.Combine(sFolder, "up", "a.clm"), "claim a");
			RunAgent("wrong", "<TransmitMode>1</TransmitMode>");
			Assert.True(File.Exists(Path.Combine(sFolder, "up", "a.clm")));
			Assert.Empty(Directory.GetFiles(Path.Combine(sFolder, "site", "Claims")));
			Assert.Contains("Cannot navigate to claims file upload page", Read(ACTIVITY_FILE));
		}

		[Fact]
		public void BelowIe9DownloadsTheReportsInRangeAndDeletesThem()
		{
			RunDownload();
			Assert.Equal(new[] { "a.txt", "b.txt", "empty.txt", "gone.txt" }, Directory.GetFiles(Path.Combine(sFolder, "site", "Deleted")).Select(Path.GetFileName).OrderBy(s => s));
		}

		[Fact]
		public void Ie9ViewsTheReportsInRangeAndDeletesNothing()
		{
			// Setting svcVersion to 11.0 makes the agent take its IE9-or-later path; the finally
			// block removes the value so the other tests stay on the older path.
			RegistryKey rkIe = Registry.LocalMachine.CreateSubKey(IE_KEY);
			rkIe.SetValue("svcVersion", "11.0");
			rkIe.Flush();
			try
			{
				RunDownload();
			}
			finally
			{
				rkIe.DeleteValue("svcVersion");
				rkIe.Flush();
			}
			// Only gone.txt, which was put there beforehand, remains in Deleted, so nothing was
			// deleted on this path.
			Assert.Equal(new[] { "gone.txt" }, Directory.GetFiles(Path.Combine(sFolder, "site", "Deleted")).Select(Path.GetFileName));
		}
	}
}
