using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BlueCieloECM.TagLinkSynchronizer;
using Xunit;

namespace Tests
{
	public class TagLinkSynchronizerTests
	{
		private readonly Workspace _workspace = new Workspace();

		private TagLinkSynchronizer Synchronizer()
		{
			var synchronizer = new TagLinkSynchronizer();
			synchronizer.CurrentConfigFile = _workspace.Config("taglinks.ini");
			return synchronizer;
		}

		/// <summary>
		/// Lists the references on the vault document with that display name as Target:DisplayName,
		/// so a reference with no display name reads like T201:.
		/// </summary>
		private string[] Refs(string displayName)
		{
			return _workspace.Document(displayName).Elements("Ref").Select(r => (string)r.Attribute("Target") + ":" + (string)r.Attribute("DisplayName")).ToArray();
		}

		[Fact]
		public void OnPremiseRunLinksEachDocumentToItsTagObjects()
		{
			var synchronizer = Synchronizer();
			// A log folder of "" means the current folder.
			Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(_workspace.Folder, "logs")).FullName);
			synchronizer.CurrentConfig.LogDirectory = "";
			// The returned action is called on each status change, so this update lands while the
			// first run is going. It gives D-200 a second tag, P-102, with a new Modified time.
			var change = _workspace.OnceASecondLater("UPDATE taglinks SET TagNumbers = 'V-201;P-102', Modified = NOW() WHERE DocNumber = 'D-200' AND TagNumbers = 'V-201'");
			synchronizer.StatusChanged += (sender, e) => change();

			synchronizer.StartProcessing();

			// D-100 gets two references and D-200 one, which makes the three links counted below;
			// X-999 has no tag object and is logged and counted as missing.
			Assert.Equal(new[] { "T101:Pump link", "T102:Pump link" }, Refs("D-100 Process flow diagram"));
			Assert.Equal(new[] { "T201:" }, Refs("D-200 Piping layout"));
			var log = _workspace.Log("TaglinkSyncLog");
			Assert.Contains("Cannot find tagObject X-999", log);
			Assert.Contains("Links created: 3", log);
			Assert.Contains("tagObjects missing: 1", log);
			Assert.Single(_workspace.Column("SELECT RunAt FROM export_log"));
			// The run leaves a marker named after the configuration file beside the executable,
			// whose first line is a time less than five minutes old.
			var marker = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "lastimport-" + Path.GetFileName(synchronizer.CurrentConfigFile) + ".log");
			Assert.True(DateTime.Parse(File.ReadAllLines(marker)[0]) > DateTime.Now.AddMinutes(-5));
			// The row changed during the run is read by the next one.
			synchronizer.StartProcessing();
			Assert.Equal(new[] { "T201:", "T102:" }, Refs("D-200 Piping layout"));
		}

		[Fact]
		public void IncomingReferencesGoFromTheTagObjectAndAreNotMadeTwice()
		{
			var synchronizer = Synchronizer();
			// With incoming references, each reference is stored on the tag object's document and
			// targets the link document, as the Refs checks below show.
			synchronizer.CurrentConfig.ReferenceDirection = "Incoming";

			synchronizer.StartProcessing();
			// Moving the date back makes the second run read every row again, so all three links
			// are found as existing and none is created.
			synchronizer.LastImportDate = "2000/01/01 00:00:00";
			synchronizer.StartProcessing();

			Assert.Empty(Refs("D-100 Process flow diagram"));
			Assert.Equal(new[] { "D100:Pump link" }, Refs("P-101"));
			Assert.Equal(new[] { "D200:" }, Refs("V-201"));
			var log = _workspace.Log("TaglinkSyncLog");
			Assert.Contains("Reference already exists: from P-101 to D-100 Process flow diagram", log);
			Assert.Contains("Links exisiting: 3", log);
			Assert.Contains("Links created: 0", log);
		}

		[Fact]
		public void CancelStopsTheRunWithoutCommittingOrMovingTheLastImportDate()
		{
			var synchronizer = Synchronizer();
			// Cancelling at the first status change leaves no reference behind, and LastImportDate
			// keeps its starting value, SqlDateTime.MinValue as text.
			synchronizer.StatusChanged += (sender, e) => synchronizer.CancelProcessing();

			synchronizer.StartProcessing();

			Assert.Contains("Operation cancelled by user", _workspace.Log("TaglinkSyncLog"));
			Assert.Empty(Refs("D-100 Process flow diagram"));
			Assert.Equal(System.Data.SqlTypes.SqlDateTime.MinValue.ToString(), synchronizer.LastImportDate);
		}

		[Fact]
		public void CloudRunSendsOneLinkPerDocumentAndCountsRefusals()
		{
			string storeFile;
			var url = _workspace.StartCloud("right-key", out storeFile);
			var synchronizer = Synchronizer();
			synchronizer.CurrentConfig.MeridianCloudApiUrl = url + "/taglinks";
			synchronizer.CurrentConfig.MeridianCloudApiSubscriptionKey = "right-key";

			synchronizer.StartProcessing();
			// This run is refused, so the store holds only the first run's two items while the log
			// shows two errors and the 401.
			synchronizer.CurrentConfig.MeridianCloudApiSubscriptionKey = "wrong-key";
			synchronizer.StartProcessing();

			var links = Workspace.Stored(storeFile).Select(s => (System.Collections.Generic.Dictionary<string, object>)s["item"]).ToList();
			Assert.Equal(new[] { "D-100", "D-200" }, links.Select(l => l["GlobalId"]));
			// D-200 carries V-201 and X-999 even though X-999 has no tag object in the vault; the
			// cast needs the JSON array to come back as an ArrayList.
			Assert.Equal(new object[] { "V-201", "X-999" }, ((ArrayList)links[1]["RelatedAssetGlobalIds"]).ToArray());
			var log = _workspace.Log("TaglinkSyncLog");
			Assert.Contains("Imported tag link: D-200", log);
			Assert.Contains("Links errored: 0", log);
			Assert.Contains("Links errored: 2", log);
			Assert.Contains("(401) Unauthorized", log);
			// With the table emptied, the next run processes no records.
			_workspace.Sql("DELETE FROM taglinks");
			synchronizer.StartProcessing();
			Assert.Contains("Records processed: 0", _workspace.Log("TaglinkSyncLog"));
		}

		[Fact]
		public async Task FailureGoesToTheErrorLogAndByMail()
		{
			var mail = Workspace.ReceiveMail();
			var synchronizer = Synchronizer();
			// A vault name with no vault behind it makes the run fail while getting vault data.
			synchronizer.CurrentConfig.Vault.VaultName = "Missing";
			synchronizer.CurrentConfig.LogErrorEmail = "admin@example.com";

			var error = Assert.Throws<Exception>(() => synchronizer.StartProcessing());

			Assert.StartsWith("Error getting Vault Data: No vault 'Missing'", error.Message);
			Assert.Contains("[Error] Error getting Vault Data", _workspace.Log(Path.Combine("errors", "TagLinkSyncError")));
			// Waiting with a ten-second limit turns a mail that never arrives into a failed
			// assertion instead of a blocked test.
			Assert.Same(mail, await Task.WhenAny(mail, Task.Delay(10000)));
			var conversation = await mail;
			Assert.Contains("RCPT TO:<admin@example.com>", conversation);
			Assert.Contains("Subject: Error reported by Tag Synchronizer", conversation);
		}
	}
}
