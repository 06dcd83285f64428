using System;
using System.Threading;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
	public class DoWorkEventArgs : EventArgs
	{
		//
		// Constructors and Destructors
		//

		public DoWorkEventArgs()
		{
		}

		//
		// Fields
		//
		public object Argument;
		public object Result;
	}

	public class RunWorkerCompletedEventArgs
		: EventArgs
	{
		//
		// Constructors and Destructors
		//

		public RunWorkerCompletedEventArgs()
		{
		}

		//
		// Fields
		//
		public object Result;
	}

	/// <summary>
	/// Minimal worker: each RunWorkerAsync starts one new thread that raises DoWork and then
	/// RunWorkerCompleted.
	/// </summary>
	public class BackgroundWorker
		: IDisposable
	{
		//
		// Constructors and Destructors
		//

		public BackgroundWorker()
		{
			_workingThreadStart = new ThreadStart(DoWorkDelegate);
		}
		~BackgroundWorker()
		{
			Dispose(false);
		}

		//
		// Events
		//
		public event DoWorkEventHandler DoWork;
		public event RunWorkerCompletedEventHandler RunWorkerCompleted;

		//
		// Properties
		//

		public bool IsBusy
		{
			get
			{
				return _running;
			}
		}

		//
		// Methods
		//

		private void DoWorkDelegate()
		{
			try
			{
				DoWorkEventArgs eventArguments = new DoWorkEventArgs();

				if (DoWork != null)
				{
					eventArguments.Argument = _argument;
					// Handlers run on the worker thread, so UI updates from them must be
					// marshalled to the UI thread. A handler that throws is logged, and the work
					// still completes with the Result it left.
					try
					{
						DoWork(this, eventArguments);
					}
					catch (Exception ex)
					{
						DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "DoWorkDelegate");
					}
				}

				if (RunWorkerCompleted != null)
				{
					RunWorkerCompletedEventArgs runWorkerCompletedEventArguments = new RunWorkerCompletedEventArgs();
					// Result carries what the DoWork handler left in its event arguments.
					runWorkerCompletedEventArguments.Result = eventArguments.Result;

					RunWorkerCompleted(this, runWorkerCompletedEventArguments);
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "DoWorkDelegate");
			}
			finally
			{
				// Cleared even when a handler throws; such exceptions are only logged and never
				// reach the caller.
				_running = false;
			}
		}

		public void RunWorkerAsync(object argument)
		{
			try
			{
				// A call made while busy is dropped without notice, and its argument is lost.
				if (!_running)
				{
					_running = true;
					_workingThread = new Thread(_workingThreadStart);
					_argument = argument;
					_workingThread.Start();
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "RunWorkerAsync");
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
		}

		#endregion

		//
		// Fields
		//
		private Thread _workingThread;
		private ThreadStart _workingThreadStart;
		private bool _running;
		private object _argument;
	}
}
