// Stand-in for the vault server's client API, which these machines lack (see README): the enums and
// the collection type that the synchronizers use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BlueCieloECM.InnoCielo.Meridian
{
	public enum OperatorKind { EqualTo }

	public enum FSObjectKind { Folder }

	public enum PropertyDefFlags { Editable }

	public enum EndDraftVersionFlags { None }

	public enum DocumentWorkflowStatus { UnderChange, InApproval, Approved, Released, Retired }

	[Flags]
	public enum DocumentWorkflowFlags
	{
		None = 0,
		CheckInOverNewPart = 1,
		CheckInOverNewVersion = 2,
		CheckInPendingRevision = 4,
		CheckIn = 8,
		RejectForRework = 16,
		IncludeForApproval = 32,
		Approve1 = 64,
		EndApproval = 128,
		RetireDocument = 256
	}

	public class BCReadOnlyCollection<T> : ReadOnlyCollection<T>
	{
		public BCReadOnlyCollection(IList<T> items) : base(items) { }
	}
}
