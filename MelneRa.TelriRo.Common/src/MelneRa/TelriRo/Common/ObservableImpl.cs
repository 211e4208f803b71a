using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.Common
{
	/// <summary>
	/// The observer list behind the model's IObservable classes: they hand Subscribe on to it and
	/// call NotifyOnNext / NotifyOnError when they change or fail.
	/// </summary>
	public class ObservableImpl<T>
	{
		private readonly List<IObserver<T>> observers = new List<IObserver<T>>();

		public IDisposable Subscribe(IObserver<T> observer)
		{
			lock (observers)
			{
				if (!observers.Contains(observer))
					observers.Add(observer);
			}
			return new Unsubscriber(observers, observer);
		}

		public void NotifyOnNext(T value)
		{
			foreach (IObserver<T> observer in Snapshot())
				observer.OnNext(value);
		}

		public void NotifyOnError(Exception error)
		{
			foreach (IObserver<T> observer in Snapshot())
				observer.OnError(error);
		}

		private IObserver<T>[] Snapshot()
		{
			lock (observers)
				return observers.ToArray();
		}

		private class Unsubscriber : IDisposable
		{
			private readonly List<IObserver<T>> observers;
			private readonly IObserver<T> observer;

			public Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
			{
				this.observers = observers;
				this.observer = observer;
			}

			public void Dispose()
			{
				lock (observers)
					observers.Remove(observer);
			}
		}
	}
}
