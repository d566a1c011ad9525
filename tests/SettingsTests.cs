/*
 * Checks both programs' Settings classes. A saved file keeps connection-string passwords and the
 * Cloud subscription key out of plain text, and loading gives the exact values back. Settings the
 * test never set come through the round trip unchanged. Loading, dropping and collecting a
 * settings object leaves the file as it was. TagLinkSynchronizer keeps its recent configuration
 * list across instances.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;
using LinkSettings = BlueCieloECM.TagLinkSynchronizer.Settings;
using TagSettings = BlueCieloECM.TagSynchronizer.Settings;

namespace Tests
{
	public class SettingsTests
	{
		/// <summary>
		/// xUnit builds a new instance of the class for each test, so each test works in its own
		/// Workspace.
		/// </summary>
		private readonly Workspace _workspace = new Workspace();
		private const string WithPassword = "Data Source=localhost;Initial Catalog=tagtest;User ID=tagsync;Password=tagsync";
		private const string WithoutPassword = "Data Source=localhost;Initial Catalog=tagtest;Integrated Security=true";
		/// <summary>
		/// The same kind of secret spelled with the UID and Pwd keywords and spaces around the
		/// equals sign; the round trip at the end expects this exact text back, spaces included.
		/// </summary>
		private const string WithPwd = "Data Source=localhost;Initial Catalog=tagtest;UID=tagsync;Pwd = tagsecret";

		[Fact]
		public void ConfigSavedByEitherProgramLoadsBackWithItsSecretsProtected()
		{
			var linkSettings = new LinkSettings(_workspace.Config("taglinks.ini"));
			linkSettings.ImportDBConnectionString = WithPassword;
			linkSettings.ExportDBConnectionString = WithoutPassword;
			linkSettings.MeridianCloudApiSubscriptionKey = "subscription-key";
			var linkFile = Path.Combine(_workspace.Folder, "saved-links.ini");
			linkSettings.Save(linkFile);
			var tagSettings = new TagSettings(_workspace.Config("tags.ini"));
			tagSettings.ImportDBConnectionString = WithPassword;
			tagSettings.ExportDBConnectionString = WithoutPassword;
			tagSettings.MeridianCloudApiSubscriptionKey = "subscription-key";
			var tagFile = Path.Combine(_workspace.Folder, "saved-tags.ini");
			tagSettings.Save(tagFile);

			// Both saved files are searched for the password text and for the key in plain form.
			foreach (var text in new[] { File.ReadAllText(linkFile), File.ReadAllText(tagFile) })
			{
				Assert.DoesNotContain("Password=tagsync", text);
				Assert.DoesNotContain("subscription-key", text);
			}
			// A connection string without a password is written as it stands, so only the secret
			// parts are hidden.
			Assert.Contains("ConnectionString=" + WithoutPassword, File.ReadAllText(linkFile));
			var linkLoaded = new LinkSettings(linkFile);
			Assert.Equal(WithPassword, linkLoaded.ImportDBConnectionString);
			Assert.Equal(WithoutPassword, linkLoaded.ExportDBConnectionString);
			Assert.Equal("subscription-key", linkLoaded.MeridianCloudApiSubscriptionKey);
			// These mappings come from the starting taglinks.ini and were never set here, so they
			// show that saving keeps what the test did not touch.
			Assert.Equal(new[] { "DocNumber", "TagNumbers" }, linkLoaded.MeridianCloudPropertyMappings.Select(m => m.Source));
			var tagLoaded = new TagSettings(tagFile);
			Assert.Equal(WithPassword, tagLoaded.ImportDBConnectionString);
			Assert.Equal(WithoutPassword, tagLoaded.ExportDBConnectionString);
			Assert.Equal("subscription-key", tagLoaded.MeridianCloudApiSubscriptionKey);
			// Likewise for tags.ini: its add actions and its four property mappings come back
			// after the save.
			Assert.Equal(new[] { "A", "U" }, tagLoaded.ActionAdd);
			Assert.Equal(4, tagLoaded.PropertyMappings.Count);

			// A Pwd password is protected too, and settings loaded and dropped do not write the
			// file again.
			LoadAndDrop(linkFile, tagFile);
			linkLoaded.ImportDBConnectionString = tagLoaded.ImportDBConnectionString = WithPwd;
			linkLoaded.Save();
			tagLoaded.Save();
			// Forcing a collection and waiting for finalizers makes the LoadAndDrop instances go
			// now. Had they written their older WithPassword values on the way out, the files
			// would not give WithPwd back below.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.DoesNotContain("tagsecret", File.ReadAllText(linkFile) + File.ReadAllText(tagFile));
			Assert.Equal(WithPwd, new LinkSettings(linkFile).ImportDBConnectionString);
			Assert.Equal(WithPwd, new TagSettings(tagFile).ImportDBConnectionString);
		}

		/// <summary>
		/// Kept out of line so the two instances live only in this method's frame, with no
		/// reference left in the test method to keep them from being collected.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void LoadAndDrop(string linkFile, string tagFile)
		{
			new LinkSettings(linkFile);
			new TagSettings(tagFile);
		}

		[Fact]
		public void RecentConfigFilesListTheNewestFirst()
		{
			// The assertions below need these two calls for the same name to give two different
			// paths.
			var first = _workspace.Config("taglinks.ini");
			var second = _workspace.Config("taglinks.ini");
			var synchronizer = new BlueCieloECM.TagLinkSynchronizer.TagLinkSynchronizer();
			synchronizer.CurrentConfigFile = first;
			synchronizer.CurrentConfigFile = second;
			synchronizer.CurrentConfigFile = first;

			// A new instance reads the list, so it outlives the synchronizer that set it. After
			// first, second, first it starts with first then second, and holds first only once.
			var recent = new BlueCieloECM.TagLinkSynchronizer.TagLinkSynchronizer().RecentConfigFiles;

			Assert.Equal(new[] { first, second }, recent.Take(2));
			Assert.Single(recent, f => f == first);
		}
	}
}
