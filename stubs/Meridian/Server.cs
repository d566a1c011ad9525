// Stand-in for the vault server's client API, which these machines lack (see README): the vault's
// environment, searches, documents, references, folders and workflow, worked on one VaultFile.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlueCieloECM.InnoCielo.Meridian.Server
{
	public class BCRepository
	{
		internal readonly VaultFile Data;

		internal BCRepository(VaultFile data)
		{
			Data = data;
			Environment = new BCEnvironment(data);
		}

		public BCEnvironment Environment { get; private set; }
		public bool WorkIsolationMode { get { return Data.WorkIsolationMode; } }
		public BCFolder Root { get { return new BCFolder(this, "\\"); } }

		public BCSearchQuery NewSearchQuery() { return new BCSearchQuery(); }

		public BCReadOnlyCollection<BCDocument> ExecuteQuery(BCSearchQuery query)
		{
			// Every filter here matches by case-insensitive equality and ignores its Operator,
			// unlike the real search, which applies the operator.
			return new BCReadOnlyCollection<BCDocument>(Data.Documents
				.Where(d => query.DocumentTypeFilters.Count == 0 || query.DocumentTypeFilters.Any(t => t.Name == d.Type))
				.Where(d => query.Filters.All(f => Same(d.Get(f.Property.FullName), f.Value)))
				.Select(d => new BCDocument(this, d)).ToList());
		}

		public bool IsUniqueValue(string propertyName, string value)
		{
			var property = Environment.Find(propertyName);
			return !Data.Documents.Any(d => Same(d.Get(property.FullName), value));
		}

		public object[] LoadPropertyValues(BCDocument document, IList<string> propertyNames, PropertyDefFlags flags)
		{
			return propertyNames.Select(n => (object)document.Record.Get(Environment.Find(n).FullName)).ToArray();
		}

		public void SavePropertyValues(BCDocument document, IList<string> propertyNames, object[] values)
		{
			for (var i = 0; i < propertyNames.Count; i++)
				document.Record.Set(Environment.Find(propertyNames[i]).FullName, Convert.ToString(values[i]));
		}

		/// <summary>A new document starts under revision, in the given folder.</summary>
		public BCDocument NewDocument(BCFolder folder, BCDocumentType type)
		{
			var record = new VaultDocument { ID = Guid.NewGuid().ToString("N").Substring(0, 8), Type = type.Name, Folder = folder.Path, Status = DocumentWorkflowStatus.UnderChange };
			Data.Documents.Add(record);
			return new BCDocument(this, record);
		}

		public void Commit() { Data.Save(); }

		private static bool Same(string stored, object value)
		{
			return string.Equals(stored, Convert.ToString(value), StringComparison.OrdinalIgnoreCase);
		}
	}

	public class BCNamedObject
	{
		public string Name { get; internal set; }
	}

	public class BCDocumentType : BCNamedObject { }

	public class BCDocRefType : BCNamedObject { }

	public class BCPropertyDef : BCNamedObject
	{
		public string FullName { get; internal set; }
		internal bool FieldPath;
	}

	public class BCPropertySet : BCNamedObject
	{
		public BCNamedCollection<BCPropertyDef> PropertyDefs { get; internal set; }

		public BCPropertyDef GetPropertyDefWithName(string name) { return PropertyDefs[name]; }
	}

	/// <summary>Looked up by name; an unknown name throws.</summary>
	public class BCNamedCollection<T> : List<T> where T : BCNamedObject
	{
		public BCNamedCollection(IEnumerable<T> items) : base(items) { }

		public T this[string name]
		{
			get
			{
				var item = this.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
				if (item == null) throw new KeyNotFoundException(typeof(T).Name + " not found: " + name);
				return item;
			}
		}
	}

	public class BCEnvironment
	{
		internal BCEnvironment(VaultFile data)
		{
			DocumentTypes = new BCNamedCollection<BCDocumentType>(data.DocumentTypes.Select(t => new BCDocumentType { Name = t.Name }));
			DocRefTypes = new BCNamedCollection<BCDocRefType>(data.RefTypes.Select(t => new BCDocRefType { Name = t.Name }));
			var sets = data.PropertySets.ToList();
			if (!sets.Any(s => s.Name == "CommonPropertySet"))
				sets.Add(new VaultPropertySet { Name = "CommonPropertySet", Properties = { new VaultProperty { Name = "_DISPLAYNAME" } } });
			PropertySets = new BCNamedCollection<BCPropertySet>(sets.Select(s => new BCPropertySet
			{
				Name = s.Name,
				PropertyDefs = new BCNamedCollection<BCPropertyDef>(s.Properties.Select(p => new BCPropertyDef { Name = p.Name, FullName = s.Name + "." + p.Name, FieldPath = p.FieldPath }))
			}));
		}

		public BCNamedCollection<BCDocumentType> DocumentTypes { get; private set; }
		public BCNamedCollection<BCDocRefType> DocRefTypes { get; private set; }
		public BCNamedCollection<BCPropertySet> PropertySets { get; private set; }
		public IEnumerable<BCPropertyDef> AllDocumentProperties { get { return PropertySets.SelectMany(s => s.PropertyDefs); } }

		/// <summary>The properties of the field-path definition when the given one is among them, otherwise null.</summary>
		public BCPropertyDef[] GetFieldPathDefinition(BCPropertyDef property)
		{
			return property.FieldPath ? AllDocumentProperties.Where(p => p.FieldPath).ToArray() : null;
		}

		/// <summary>A property by its full name "Set.Property".</summary>
		internal BCPropertyDef Find(string fullName)
		{
			var parts = fullName.Split('.');
			return PropertySets[parts[0]].PropertyDefs[parts[1]];
		}
	}

	public class BCSearchQuery
	{
		internal readonly List<BCPropertyFilter> Filters = new List<BCPropertyFilter>();
		public List<BCDocumentType> DocumentTypeFilters { get; } = new List<BCDocumentType>();

		public BCPropertyFilter NewPropertyFilter()
		{
			var filter = new BCPropertyFilter();
			Filters.Add(filter);
			return filter;
		}
	}

	public class BCPropertyFilter
	{
		public OperatorKind Operator { get; set; }
		public BCPropertyDef Property { get; set; }
		public object Value { get; set; }
	}

	public class BCFSObject
	{
		public virtual string DisplayName { get; set; }
	}

	public class BCFolder : BCFSObject
	{
		private readonly BCRepository _repository;

		internal BCFolder(BCRepository repository, string path)
		{
			_repository = repository;
			Path = path;
		}

		/// <summary>"\" for the root, "\A\B" below it.</summary>
		public string Path { get; private set; }

		/// <summary>Renaming moves the folder's own entry; the callers name a folder right after NewFolder.</summary>
		public override string DisplayName
		{
			get { return Path.Substring(Path.LastIndexOf('\\') + 1); }
			set
			{
				var folders = _repository.Data.Folders;
				var newPath = Path.Substring(0, Path.LastIndexOf('\\') + 1) + value;
				folders[folders.IndexOf(Path)] = newPath;
				Path = newPath;
			}
		}

		/// <summary>The start of each child folder's path.</summary>
		private string ChildPrefix { get { return Path == "\\" ? Path : Path + "\\"; } }

		public Dictionary<string, BCFSObject> Elements(FSObjectKind kind)
		{
			var prefix = ChildPrefix;
			return _repository.Data.Folders
				.Where(f => f.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && f.Length > prefix.Length && f.IndexOf('\\', prefix.Length) < 0)
				.ToDictionary(f => f.Substring(prefix.Length), f => (BCFSObject)new BCFolder(_repository, f), StringComparer.OrdinalIgnoreCase);
		}

		public BCFolder NewFolder()
		{
			var path = ChildPrefix + "New Folder " + Guid.NewGuid().ToString("N");
			_repository.Data.Folders.Add(path);
			return new BCFolder(_repository, path);
		}
	}

	public class BCDocument
	{
		internal readonly VaultDocument Record;

		internal BCDocument(BCRepository repository, VaultDocument record)
		{
			Repository = repository;
			Record = record;
		}

		public BCRepository Repository { get; private set; }
		public string ID { get { return Record.ID; } }
		public string DisplayName
		{
			get { return Record.Get("CommonPropertySet._DISPLAYNAME"); }
			set { Record.Set("CommonPropertySet._DISPLAYNAME", value); }
		}
		public BCVersionable Versionable { get { return new BCVersionable(Record); } }
		public BCWorkflow Workflow { get { return new BCWorkflow(Record); } }

		public List<string> OutgoingDocuments(BCDocRefType refType)
		{
			return Record.Refs.Where(r => r.Type == refType.Name).Select(r => r.Target).ToList();
		}

		public BCDocRef NewDocRef(string targetId, BCDocRefType refType)
		{
			var reference = new VaultRef { Type = refType.Name, Target = targetId };
			Record.Refs.Add(reference);
			return new BCDocRef(reference);
		}
	}

	public class BCDocRef
	{
		private readonly VaultRef _reference;

		internal BCDocRef(VaultRef reference) { _reference = reference; }

		public string DisplayName
		{
			get { return _reference.DisplayName; }
			set { _reference.DisplayName = value; }
		}
	}

	public class BCVersionable
	{
		private readonly VaultDocument _record;

		internal BCVersionable(VaultDocument record) { _record = record; }

		public bool IsUnderRevisionByAnyone
		{
			get { return _record.Status != DocumentWorkflowStatus.Released && _record.Status != DocumentWorkflowStatus.Retired; }
		}

		public string VersionNr
		{
			get { return _record.Version; }
			set { _record.Version = value; }
		}

		/// <summary>Work isolation mode: ends the draft and releases the document.</summary>
		public void EndDraftVersion(EndDraftVersionFlags flags, string comment)
		{
			_record.Status = DocumentWorkflowStatus.Released;
		}
	}

	/// <summary>
	/// Under change a document can be checked in (released) or routed through approval
	/// (IncludeForApproval, Approve1, EndApproval); a released document can be retired.
	/// </summary>
	public class BCWorkflow
	{
		private static readonly Dictionary<DocumentWorkflowStatus, Dictionary<DocumentWorkflowFlags, DocumentWorkflowStatus>> Transitions =
			new Dictionary<DocumentWorkflowStatus, Dictionary<DocumentWorkflowFlags, DocumentWorkflowStatus>>
			{
				{ DocumentWorkflowStatus.UnderChange, new Dictionary<DocumentWorkflowFlags, DocumentWorkflowStatus>
					{ { DocumentWorkflowFlags.CheckIn, DocumentWorkflowStatus.Released }, { DocumentWorkflowFlags.IncludeForApproval, DocumentWorkflowStatus.InApproval } } },
				{ DocumentWorkflowStatus.InApproval, new Dictionary<DocumentWorkflowFlags, DocumentWorkflowStatus> { { DocumentWorkflowFlags.Approve1, DocumentWorkflowStatus.Approved } } },
				{ DocumentWorkflowStatus.Approved, new Dictionary<DocumentWorkflowFlags, DocumentWorkflowStatus> { { DocumentWorkflowFlags.EndApproval, DocumentWorkflowStatus.Released } } },
				{ DocumentWorkflowStatus.Released, new Dictionary<DocumentWorkflowFlags, DocumentWorkflowStatus> { { DocumentWorkflowFlags.RetireDocument, DocumentWorkflowStatus.Retired } } },
				{ DocumentWorkflowStatus.Retired, new Dictionary<DocumentWorkflowFlags, DocumentWorkflowStatus>() }
			};

		private readonly VaultDocument _record;

		internal BCWorkflow(VaultDocument record) { _record = record; }

		public DocumentWorkflowStatus Status { get { return _record.Status; } }

		public DocumentWorkflowFlags PossibleNextStates
		{
			get { return Transitions[_record.Status].Keys.Aggregate(DocumentWorkflowFlags.None, (all, f) => all | f); }
		}

		public void ChangeState(DocumentWorkflowFlags transition, string comment, string manager)
		{
			DocumentWorkflowStatus next;
			if (!Transitions[_record.Status].TryGetValue(transition, out next))
				throw new InvalidOperationException(transition + " is not possible from " + _record.Status);
			_record.Status = next;
		}
	}
}
