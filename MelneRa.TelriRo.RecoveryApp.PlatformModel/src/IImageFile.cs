/*
 * Observable image file found by path and image index, with the OS configuration it holds.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
	public interface IImageFile : IObservable<IImageFile>
	{
		// Properties
		string Path { get; }
		int ImageIndex { get; }
		IImageFileOS OSConfiguration { get; }

		// Methods
		void RerootPath(string oldRoot, string newRoot);
	}
}
