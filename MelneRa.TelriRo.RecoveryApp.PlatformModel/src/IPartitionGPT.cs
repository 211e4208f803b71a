/*
 * GPT partition type, id and name fields, plus helpers that work on the 64-bit attribute mask.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IPartitionGPT
	{
		// Properties
		Guid GPTPartitionType { get; set; }
		Guid GPTPartitionId { get; set; }
		ulong GPTPartitionAttributes { get; }
		string GPTPartitionName { get; set; }

		// Methods
		bool IsAttributeSet(ulong attribute);
		/// <summary>
		/// Attribute changes go through these methods, since the attribute mask property has no
		/// setter.
		/// </summary>
		ulong AddAttribute(ulong attribute);
		ulong ClearAttribute(ulong attribute);
		ulong ClearAllAttributes();
	}
}
