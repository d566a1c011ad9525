using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Each test works in a folder of its own: a copy of the example vault (MERIDIAN_VAULT_DIR points
	/// there), a copy of an example config pointed at the tagtest database and the folder's logs,
	/// and the example rows loaded afresh into tagtest. Earlier tests' last-import markers, which the
	/// programs keep beside the (test host) executable, are removed.
	/// </summary>
	public class Workspace
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "tagsync-tests", Guid.NewGuid().ToString("N"));
		private static readonly string Examples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "examples");

		public Workspace()
		{
			Directory.CreateDirectory(Folder);
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			File.Copy(Path.Combine(Examples, "Plant.vault.xml"), Path.Combine(Folder, "Plant.vault.xml"));
			Environment.SetEnvironmentVariable("MERIDIAN_VAULT_DIR", Folder);
			foreach (var marker in Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "lastimport-" + new string('?', 32) + "-tag*.ini.log"))
				File.Delete(marker);
			var script = File.ReadAllText(Path.Combine(Examples, "tagdemo.sql")).Replace("tagdemo", "tagtest");
			Sql(script.Substring(0, script.IndexOf("CREATE USER")));
		}

		/// <summary>A copy of the example config, named uniquely so that it has no last-import marker yet.</summary>
		public string Config(string example)
		{
			var fileName = Path.Combine(Folder, Guid.NewGuid().ToString("N") + "-" + example);
			File.WriteAllText(fileName, File.ReadAllText(Path.Combine(Examples, example))
				.Replace("tagdemo", "tagtest").Replace("=logs", "=" + Path.Combine(Folder, "logs")));
			return fileName;
		}

		public void Sql(string sql)
		{
			using (var connection = new MySqlConnection("Server=localhost;User ID=tagsync;Password=tagsync"))
			{
				connection.Open();
				new MySqlCommand("CREATE DATABASE IF NOT EXISTS tagtest; USE tagtest; " + sql, connection).ExecuteNonQuery();
			}
		}

		/// <summary>An action that runs the SQL on its first call only, once the current second has passed.</summary>
		public Action OnceASecondLater(string sql)
		{
			var done = false;
			return () =>
			{
				if (done) return;
				done = true;
				System.Threading.Thread.Sleep(1100);
				Sql(sql);
			};
		}

		public List<string> Column(string sql)
		{
			using (var connection = new MySqlConnection("Server=localhost;Database=tagtest;User ID=tagsync;Password=tagsync"))
			{
				connection.Open();
				var values = new List<string>();
				using (var reader = new MySqlCommand(sql, connection).ExecuteReader())
					while (reader.Read()) values.Add(reader.IsDBNull(0) ? null : reader.GetValue(0).ToString());
				return values;
			}
		}

		public XElement Document(string displayName)
		{
			return XDocument.Load(Path.Combine(Folder, "Plant.vault.xml")).Root.Elements("Document")
				.SingleOrDefault(d => d.Elements("Value").Any(v => (string)v.Attribute("Name") == "CommonPropertySet._DISPLAYNAME" && v.Value == displayName));
		}

		public static string Value(XElement document, string property)
		{
			return document.Elements("Value").Where(v => (string)v.Attribute("Name") == property).Select(v => v.Value).SingleOrDefault();
		}

		public List<string> Folders()
		{
			return XDocument.Load(Path.Combine(Folder, "Plant.vault.xml")).Root.Elements("Folder").Select(f => f.Value).ToList();
		}

		/// <summary>The text of the dated log file (e.g. "TagSyncLog") under the workspace's logs.</summary>
		public string Log(string name)
		{
			var fileName = Path.Combine(Folder, "logs", name + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
			return File.Exists(fileName) ? File.ReadAllText(fileName) : "";
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Runs the Meridian Cloud stand-in; returns the URL base and the file it keeps.</summary>
		public string StartCloud(string key, out string storeFile)
		{
			var port = FreePort();
			storeFile = Path.Combine(Folder, "cloud.jsonl");
			MeridianCloud.CloudApi.Start(port, key, storeFile);
			return "http://127.0.0.1:" + port;
		}

		public static List<Dictionary<string, object>> Stored(string storeFile)
		{
			var serializer = new JavaScriptSerializer();
			return File.Exists(storeFile) ? File.ReadAllLines(storeFile).Select(l => serializer.Deserialize<Dictionary<string, object>>(l)).ToList() : new List<Dictionary<string, object>>();
		}

		/// <summary>Takes one mail on localhost's SMTP port and returns its whole conversation.</summary>
		public static Task<string> ReceiveMail()
		{
			var listener = new TcpListener(IPAddress.Loopback, 25);
			listener.Start();
			return Task.Run(() =>
			{
				var text = new StringBuilder();
				using (var client = listener.AcceptTcpClient())
				using (var reader = new StreamReader(client.GetStream()))
				using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
				{
					writer.WriteLine("220 test");
					string line;
					var inData = false;
					while ((line = reader.ReadLine()) != null)
					{
						text.AppendLine(line);
						if (inData) { if (line == ".") { inData = false; writer.WriteLine("250 OK"); } continue; }
						if (line.StartsWith("DATA")) { inData = true; writer.WriteLine("354 go on"); }
						else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
						else writer.WriteLine("250 OK");
					}
				}
				listener.Stop();
				return text.ToString();
			});
		}
	}
}
