using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlueCieloECM.TagSynchronizer;
using Xunit;

namespace Tests
{
	public class TagSynchronizerTests
	{
		private readonly Workspace _workspace = new Workspace();

		private TagSynchronizer Synchronizer()
		{
			var synchronizer = new TagSynchronizer();
			synchronizer.CurrentConfigFile = _workspace.Config("tags.ini");
			return synchronizer;
		}

		/// <summary>
		/// One TagNumber=Result string per row, in tag order; COALESCE turns a missing Result into
		/// an empty one, so P-101= means nothing was written.
		/// </summary>
		private List<string> Results()
		{
			return _workspace.Column("SELECT CONCAT(TagNumber, '=', COALESCE(Result, '')) FROM tags ORDER BY TagNumber");
		}

		[Fact]
		public void OnPremiseRunCreatesUpdatesAndRetiresTagsAndWritesTheResults()
		{
			// P-301 is the row that creates a document, and pointing it at a content file lets the
			// created document's content be checked.
			_workspace.Sql("UPDATE tags SET ContentFile = 'examples/content/P-101.txt' WHERE TagNumber = 'P-301'");
			var synchronizer = Synchronizer();
			var change = _workspace.OnceASecondLater("UPDATE tags SET Description = 'Feed pump, changed', Modified = NOW() WHERE TagNumber = 'P-101'");
			synchronizer.StatusChanged += (sender, e) => change();

			synchronizer.StartProcessing();

			// P-101 already exists. The run sets its description from the row and moves it to
			// version 2, released. Its content sits in the Plant.vault.xml.content folder under
			// the name in its Content attribute.
			var updated = _workspace.Document("P-101");
			Assert.Equal("Feed pump, renewed", Workspace.Value(updated, "Custom.Description"));
			Assert.Equal("2", (string)updated.Attribute("Version"));
			Assert.Equal("Released", (string)updated.Attribute("Status"));
			Assert.Equal("Datasheet of feed pump P-101", File.ReadAllText(Path.Combine(_workspace.Folder, "Plant.vault.xml.content", (string)updated.Attribute("Content"))).Trim());
			var created = _workspace.Document("P-301");
			// NewDocument starts a document under change, so Released here shows the run moved the
			// new document on from that state.
			Assert.Equal(@"\Tags\Area3", (string)created.Attribute("Folder"));
			Assert.Equal("Released", (string)created.Attribute("Status"));
			Assert.Equal("Pump", Workspace.Value(created, "Custom.TagType"));
			Assert.True(File.Exists(Path.Combine(_workspace.Folder, "Plant.vault.xml.content", (string)created.Attribute("Content"))));
			Assert.Equal("Retired", (string)_workspace.Document("V-201").Attribute("Status"));
			// Every row gets a result; Q-404 fails because its action is unknown, and it is the
			// one tag counted as errored.
			Assert.Equal(new[] { "P-101=OK", "P-301=OK", "Q-404=FAIL", "V-201=OK" }, Results());
			var log = _workspace.Log("TagSyncLog");
			Assert.Contains("Unknown action for tag: Q-404", log);
			Assert.Contains("Tags created: 1", log);
			Assert.Contains("Tags updated: 1", log);
			Assert.Contains("Tags retired: 1", log);
			Assert.Contains("Tags errored: 1", log);
			Assert.Single(_workspace.Column("SELECT RunAt FROM export_log"));
			// The row changed during the run is read by the next one.
			synchronizer.StartProcessing();
			Assert.Equal("Feed pump, changed", Workspace.Value(_workspace.Document("P-101"), "Custom.Description"));
		}

		[Fact]
		public void CloudRunSendsOneTagPerRow()
		{
			string storeFile;
			var url = _workspace.StartCloud("right-key", out storeFile);
			var synchronizer = Synchronizer();
			synchronizer.CurrentConfig.MeridianCloudApiUrl = url + "/tags";
			synchronizer.CurrentConfig.MeridianCloudApiSubscriptionKey = "right-key";

			synchronizer.StartProcessing();

			var tags = Workspace.Stored(storeFile).Select(s => (Dictionary<string, object>)s["item"]).ToList();
			// All four rows are sent, Q-404 included, although the on-premise run fails it for its
			// unknown action.
			Assert.Equal(new[] { "P-101", "P-301", "V-201", "Q-404" }, tags.Select(t => t["GlobalId"]));
			Assert.Equal("Area/3", tags[1]["FunctionalLocation"]);
			Assert.Contains("Imported tag: P-301", _workspace.Log("TagSyncLog"));
			Assert.Contains("Tags imported: 4", _workspace.Log("TagSyncLog"));
			_workspace.Sql("DELETE FROM tags");
			synchronizer.StartProcessing();
			// An emptied table gives a run with nothing imported.
			Assert.Contains("Tags imported: 0", _workspace.Log("TagSyncLog"));
		}

		[Fact]
		public void FailureGoesToTheErrorLog()
		{
			var synchronizer = Synchronizer();
			// The same missing vault as in the tag link tests; here only the error log under
			// errors is checked.
			synchronizer.CurrentConfig.Vault.VaultName = "Missing";

			var error = Assert.Throws<Exception>(() => synchronizer.StartProcessing());

			Assert.StartsWith("Error getting Vault Data: No vault 'Missing'", error.Message);
			Assert.Contains("[Error] Error getting Vault Data", _workspace.Log(Path.Combine("errors", "TagSyncError")));
		}

		[Fact]
		public void ConfigurationIsCheckedBeforeTheRun()
		{
			var synchronizer = Synchronizer();
			synchronizer.CurrentConfig.ImportDBNameField = "";
			Assert.Equal("ImportDBNameField not set", Assert.Throws<ApplicationException>(() => synchronizer.StartProcessing()).Message);
			// With both settings broken the folder is reported rather than the name field, so the
			// log folder check runs first.
			synchronizer.CurrentConfig.LogErrorDirectory = null;
			Assert.Equal("Error log file folder not set", Assert.Throws<ApplicationException>(() => synchronizer.StartProcessing()).Message);
			// Setting the same file again reloads it and undoes both changes above, since the next
			// failure concerns TagDocExt alone.
			synchronizer.CurrentConfigFile = synchronizer.CurrentConfigFile;
			synchronizer.CurrentConfig.TagDocExt = "tag";
			// A TagDocExt without a leading period gets past the early checks and fails only while
			// vault data is read, inside that step's message.
			Assert.Equal("Error getting Vault Data: Configuration Error: TagDocExt setting must start with a period", Assert.Throws<Exception>(() => synchronizer.StartProcessing()).Message);
			// None of these failed runs wrote a Result to any row.
			Assert.Equal(new[] { "P-101=", "P-301=", "Q-404=", "V-201=" }, Results());
		}

		[Fact]
		public void MappingsTakeConstantsLeadingCharactersNullAndSafeFieldPaths()
		{
			// The text null in a source column is stored as an empty value.
			_workspace.Sql("UPDATE tags SET TagType = 'null' WHERE TagNumber = 'P-101'");
			var synchronizer = Synchronizer();
			var mappings = synchronizer.CurrentConfig.PropertyMappings;
			// A source starting with // is a constant: the text after the slashes is stored as it
			// is.
			mappings.Add(new MappedProperty("//Constant text", "Custom.DocNumber"));
			// A number after a comma keeps that many leading characters, so P-101's description
			// Feed pump, renewed becomes Feed.
			mappings.Single(m => m.Source == "Description").Source = "Description,4";
			// Custom.Area takes at most ten characters and comes out as Area_1, the safe form the
			// test's name gives field-path values.
			mappings.Single(m => m.Source == "Area").Source = "Area,10";

			synchronizer.StartProcessing();

			var updated = _workspace.Document("P-101");
			Assert.Equal("Constant text", Workspace.Value(updated, "Custom.DocNumber"));
			Assert.Equal("Feed", Workspace.Value(updated, "Custom.Description"));
			Assert.Equal("", Workspace.Value(updated, "Custom.TagType"));
			Assert.Equal("Area_1", Workspace.Value(updated, "Custom.Area"));
		}

		[Fact]
		public void SubFolderFieldNamesTheParentOrTheFullPathAndSafeNamesAreFoundAgain()
		{
			// In a MariaDB string literal \\ stands for one backslash, so the column holds
			// \Line/7\P-301. With SubFolderFieldIsParent false, its last part is the tag itself,
			// leaving Line/7 as the folder, which is created as Line_7.
			_workspace.Sql(@"UPDATE tags SET SubFolder = '\\Line/7\\P-301' WHERE TagNumber = 'P-301'");
			var synchronizer = Synchronizer();
			synchronizer.CurrentConfig.SubFolderFieldIsParent = false;

			synchronizer.StartProcessing();
			// Renaming the row makes the second run create P-302, which has to find the folder
			// made before under its safe name.
			_workspace.Sql("UPDATE tags SET TagNumber = 'P-302' WHERE TagNumber = 'P-301'");
			synchronizer.LastImportDate = "2000/01/01 00:00:00";
			synchronizer.StartProcessing();

			Assert.Equal(@"\Tags\Line_7", (string)_workspace.Document("P-301").Attribute("Folder"));
			Assert.Equal(@"\Tags\Line_7", (string)_workspace.Document("P-302").Attribute("Folder"));
			// Only one folder under \Tags starts with Line, so Line_7 was reused rather than made
			// twice.
			Assert.Single(_workspace.Folders(), f => f.StartsWith(@"\Tags\Line"));
		}

		[Fact]
		public void SkipExistingAndSkipNonExistingLeaveThoseTagsAlone()
		{
			var synchronizer = Synchronizer();
			// With SkipExisting, P-101 keeps the vault's Feed pump, while P-301, not yet in the
			// vault, is still created.
			synchronizer.CurrentConfig.SkipExisting = true;
			synchronizer.StartProcessing();

			Assert.Equal("Feed pump", Workspace.Value(_workspace.Document("P-101"), "Custom.Description"));
			Assert.Contains("Skipping existing tag: P-101", _workspace.Log("TagSyncLog"));
			Assert.NotNull(_workspace.Document("P-301"));

			synchronizer.CurrentConfig.SkipExisting = false;
			// With SkipNonExisting, the renamed row P-302 makes no document, while P-101, read
			// again after the date is moved back, is updated.
			synchronizer.CurrentConfig.SkipNonExisting = true;
			_workspace.Sql("UPDATE tags SET TagNumber = 'P-302' WHERE TagNumber = 'P-301'");
			synchronizer.LastImportDate = "2000/01/01 00:00:00";
			synchronizer.StartProcessing();

			Assert.Null(_workspace.Document("P-302"));
			Assert.Contains("Skipping non-exisiting tag: P-302", _workspace.Log("TagSyncLog"));
			Assert.Equal("Feed pump, renewed", Workspace.Value(_workspace.Document("P-101"), "Custom.Description"));
		}

		[Fact]
		public void RetireFindsTheTagByItsIdAndReportsOneAlreadyRetired()
		{
			var synchronizer = Synchronizer();
			// Names now come from Description, so V-201 is logged as Old valve. The retire still
			// finds its document by ID, and the second run reports it already retired.
			synchronizer.CurrentConfig.ImportDBNameField = "Description";

			synchronizer.StartProcessing();
			synchronizer.LastImportDate = "2000/01/01 00:00:00";
			synchronizer.StartProcessing();

			Assert.Equal("Retired", (string)_workspace.Document("V-201").Attribute("Status"));
			var log = _workspace.Log("TagSyncLog");
			Assert.Contains("Retired tag: Old valve", log);
			Assert.Contains("Tag already retired: Old valve", log);
		}
	}
}
