// Stand-in for the vault server (see README): the plain XML file that holds one vault. Nothing is
// written back until BCRepository.Commit.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace BlueCieloECM.InnoCielo.Meridian.Server
{
	[XmlRoot("Vault")]
	public class VaultFile
	{
		[XmlAttribute] public string Machine;
		[XmlAttribute] public string DataStore;
		[XmlAttribute] public string Name;
		[XmlAttribute] public bool WorkIsolationMode;
		[XmlElement("DocumentType")] public List<VaultItem> DocumentTypes = new List<VaultItem>();
		[XmlElement("RefType")] public List<VaultItem> RefTypes = new List<VaultItem>();
		[XmlElement("PropertySet")] public List<VaultPropertySet> PropertySets = new List<VaultPropertySet>();
		[XmlElement("Folder")] public List<string> Folders = new List<string>();
		[XmlElement("Document")] public List<VaultDocument> Documents = new List<VaultDocument>();
		[XmlIgnore] public string FileName;

		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(VaultFile));

		public static VaultFile Load(string fileName)
		{
			using (var reader = File.OpenRead(fileName))
			{
				var vault = (VaultFile)Serializer.Deserialize(reader);
				vault.FileName = fileName;
				return vault;
			}
		}

		/// <summary>Every vault file (*.vault.xml) in the folder that MERIDIAN_VAULT_DIR names, by default ./examples.</summary>
		public static IEnumerable<VaultFile> All()
		{
			var folder = System.Environment.GetEnvironmentVariable("MERIDIAN_VAULT_DIR");
			if (string.IsNullOrEmpty(folder)) folder = "examples";
			return Directory.GetFiles(Path.GetFullPath(folder), "*.vault.xml").OrderBy(f => f).Select(Load);
		}

		public void Save()
		{
			using (var writer = new StreamWriter(FileName, false))
			{
				Serializer.Serialize(writer, this, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
			}
		}
	}

	public class VaultItem
	{
		[XmlAttribute] public string Name;
	}

	public class VaultPropertySet : VaultItem
	{
		[XmlElement("Property")] public List<VaultProperty> Properties = new List<VaultProperty>();
	}

	public class VaultProperty : VaultItem
	{
		/// <summary>True when the property belongs to the field-path definition.</summary>
		[XmlAttribute] public bool FieldPath;
	}

	public class VaultDocument
	{
		[XmlAttribute] public string ID;
		[XmlAttribute] public string Type;
		[XmlAttribute] public string Folder;
		[XmlAttribute] public DocumentWorkflowStatus Status = DocumentWorkflowStatus.Released;
		[XmlAttribute] public string Version = "";
		[XmlAttribute] public string Content = "";
		[XmlElement("Value")] public List<VaultValue> Values = new List<VaultValue>();
		[XmlElement("Ref")] public List<VaultRef> Refs = new List<VaultRef>();

		public string Get(string property)
		{
			var value = Values.FirstOrDefault(v => v.Name == property);
			return value == null ? "" : value.Text;
		}

		public void Set(string property, string text)
		{
			Values.RemoveAll(v => v.Name == property);
			Values.Add(new VaultValue { Name = property, Text = text ?? "" });
		}
	}

	public class VaultValue : VaultItem
	{
		[XmlText] public string Text = "";
	}

	public class VaultRef
	{
		[XmlAttribute] public string Type;
		[XmlAttribute] public string Target;
		[XmlAttribute] public string DisplayName = "";
	}
}
