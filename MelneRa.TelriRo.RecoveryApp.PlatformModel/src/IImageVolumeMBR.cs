/*
 * MBR image volume whose partition type is a single byte.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IImageVolumeMBR
	{
		// Properties
		byte Type { get; }
	}
}
