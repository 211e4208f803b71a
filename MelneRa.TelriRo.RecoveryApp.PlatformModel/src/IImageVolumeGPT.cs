/*
 * GPT image volume whose partition type is a Guid.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IImageVolumeGPT
	{
		// Properties
		Guid Type { get; }
	}
}
