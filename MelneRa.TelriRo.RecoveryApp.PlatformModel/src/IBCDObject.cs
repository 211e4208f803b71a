/*
 * Boot configuration object identified by a Guid and an alias, with a datatype code, object type,
 * description and element list.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IBCDObject
	{
		string FriendlyName { get; }
		Guid Id { get; }
		string Alias { get; }
		uint Datatype { get; }
		BCDObjectType ObjectType { get; }
		string Description { get; }
		List<IBCDElement> Properties { get; }
	}
}
