/*
 * Watches a folder tree for new whole-slide image files, queues them, and runs each queued item
 * through the steps of a processing chain on a background thread. The queue and the log are saved
 * to files named by the application id under the common application data folder, and reloaded in
 * the constructor so unfinished work resumes after a restart. Start turns on the watcher and
 * launches RunProcesses; Stop turns it off, flags cancellation and waits until the worker loop
 * ends. The watcher callbacks, callers of Enqueue and the worker thread share the queue list,
 * guarded by locking on the list itself.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

using SharpAccessory;
using SharpAccessory.Collections;
using SharpAccessory.Data.Tables;
using SharpAccessory.CognitionMaster.WholeSlideImageSupport;
using SharpAccessory.CognitionMaster.WholeSlideImageSupport.BriraRa;

namespace BriraRa.VMScanConnect
{
	/// <include file="Documentation.xml" path="Documentation/Application/*[starts-with(@name, 'Entire')]/*"/>
	public sealed class Application
	{
		/// <summary>
		/// Relative folders appended to the common application data folder; GetQueueFilename and
		/// GetLogFilename add the id and an extension.
		/// </summary>
		private const String QUEUE_PATH = @"\VMscope\VM Scan Connect\Applications";
		private const String LOG_PATH = @"\VMscope\VM Scan Connect\Logs";
		/// <summary>
		/// Milliseconds the worker sleeps when the queue is empty.
		/// </summary>
		private const Int32 IDLE_TIMEOUT = 1000;
		/// <summary>
		/// Used twice: as a sleep of 100 ms and as the count of such sleeps, giving a pause of
		/// about 10 seconds after a lone item fails.
		/// </summary>
		private const Int32 WAIT_TIMEOUT = 100;
		private const String Started = "Application.Started";
		private const String Stopped = "Application.Stopped";
		private const String Module = "Application.Module";

		private TaskResolveEventHandler taskResolve;
		private EventHandler queueChanged;
		private ProcessingChain chain;
		private Boolean autoStart;
		private String name;
		private String id;
		private Log log;
		private FileSystemWatcher watcher;
		private List<WorkItem> queue;
		/// <summary>
		/// Set by Stop to end the worker loop; isThreadRunning is cleared by the worker when it
		/// exits so Stop knows when to return.
		/// </summary>
		private Boolean isCancellationPending;
		private Boolean isThreadRunning;

		/// <include file="Documentation.xml" path="Documentation/Application/AutoStart/*"/>
		public Boolean AutoStart
		{
			get { return autoStart; }
			set { autoStart = value; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Name/*"/>
		public String Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/WatchedPath/*"/>
		public String WatchedPath
		{
			get { return watcher.Path; }
			set { watcher.Path = value; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Chain/*"/>
		public ProcessingChain Chain
		{
			get { return chain; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Enabled/*"/>
		public Boolean Enabled
		{
			// The watcher's state doubles as the started flag that Start and Stop check.
			get { return watcher.EnableRaisingEvents; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Id/*"/>
		public String Id
		{
			get { return id; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Log/*"/>
		public Log Log
		{
			get { return log; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/NumProcesses/*"/>
		public Int32 NumProcesses
		{
			get { return queue.Count; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/QueueChanged/*"/>
		public event EventHandler QueueChanged
		{
			add { queueChanged += value; }
			remove { queueChanged -= value; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/TaskResolve/*"/>
		public event TaskResolveEventHandler TaskResolve
		{
			add { taskResolve += value; }
			remove { taskResolve -= value; }
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Application/*"/>
		public Application(ProcessingChain chain, String id)
		{
			Accessory.EnsureNotNull("chain", chain);

			this.chain = chain;
			this.id = id;
			this.autoStart = false;
			this.log = new Log();
			this.name = "";

			// Every change to the log rewrites the whole log file.
			log.Changed +=
			(object sender, EventArgs e) =>
			{
				TrySaveLog(id);
			};

			this.queue = new List<WorkItem>();
			// Path is left empty here; WatchedPath sets it.
			this.watcher = new FileSystemWatcher();
			// With subdirectories included, files created in nested folders also raise Created.
			this.watcher.IncludeSubdirectories = true;
			this.watcher.Created += OnFileCreated;
			this.watcher.Error += OnWatcherError;

			// The log is loaded first because restored queue items get a ProcessHandle that writes
			// to this log.
			TryLoadLog(id);
			TryLoadQueue();
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Enqueue/*"/>
		public void Enqueue(String filename)
		{
			// A new item starts at step 0 with no attempts counted.
			WorkItem item = new WorkItem(new ProcessHandle(log, watcher.Path, filename));

			lock (queue)
			{
				queue.Add(item);
			}

			TrySaveQueue();

			// Raised on the calling thread, which for watcher-driven enqueues is a watcher
			// callback thread.
			if (queueChanged != null)
				queueChanged(this, new EventArgs());
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Start/*"/>
		public void Start(ScanConnect sc)
		{
			if (watcher.EnableRaisingEvents)
				return; // Already started.

			try
			{
				watcher.EnableRaisingEvents = true;
			}
			catch (Exception ex)
			{
				// Resets the flag so a later Start call does not return early as if already
				// started.
				watcher.EnableRaisingEvents = false;

				throw ex;
			}

			// Fire off the thread that processes the queued files.
			isThreadRunning = true;

			// isThreadRunning is set before the thread starts, so a Stop issued right away still
			// waits for the worker.
			Thread thread = new Thread(() => { RunProcesses(sc); });
			thread.Start();

			log.Append("-", Internals.Strings[Module], Log.Ok, Internals.Strings[Started]);
		}

		/// <include file="Documentation.xml" path="Documentation/Application/Stop/*"/>
		public void Stop()
		{
			if (!watcher.EnableRaisingEvents)
				return; // Already stopped.

			watcher.EnableRaisingEvents = false;

			// The flags on each process let a step in progress see the cancellation, not just the
			// loop between items.
			isCancellationPending = true;

			lock (queue)
			{
				for (Int32 i = 0; i < queue.Count; i++)
					queue[i].process.IsCancellationPending = true;
			}

			while (isThreadRunning)
			{
				// Pumps window messages while waiting so a UI thread calling Stop stays
				// responsive.
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(10);
			}

			lock (queue)
			{
				// Flags are cleared so the items left in the queue run again after the next Start.
				for (Int32 i = 0; i < queue.Count; i++)
					queue[i].process.IsCancellationPending = false;
			}

			isCancellationPending = false;

			log.Append("-", Internals.Strings[Module], Log.Ok, Internals.Strings[Stopped]);
		}

		private void OnFileCreated(Object sender, FileSystemEventArgs e)
		{
			// Items may be added to the queue if they are a WSI:
			if (WholeSlideImageFile.IsWsi(e.FullPath))
				Enqueue(e.FullPath);

			// If a folder was created and may contain WSIs:
			if (Directory.Exists(e.FullPath))
			{
				// Files already inside a newly created folder are found by a recursive scan;
				// errors during the scan are ignored.
				try
				{
					String[] files = Directory.GetFiles(e.FullPath, "*.*", SearchOption.AllDirectories);

					for (Int32 i = 0; i < files.Length; i++)
					{
						if (WholeSlideImageFile.IsWsi(files[i]))
							Enqueue(files[i]);
					}
				}
				catch (Exception) { }
			}
		}

		private void OnWatcherError(Object sender, ErrorEventArgs e)
		{
			log.Append("", "Application.FileSystemWatcher", "Error", e.GetException().Message);
		}

		private void RunProcesses(ScanConnect sc)
		{
			while (true)
			{
				// Only the head of the queue is taken; it stays in the list while it runs, so it
				// is still saved if the program stops mid-item.
				if (isCancellationPending)
					break;

				WorkItem item;
				lock (queue)
					item = queue.Count > 0 ? queue[0] : null;

				if (item == null)
				{ // Sleep for a while, because nothing needs to be done.
					Thread.Sleep(IDLE_TIMEOUT);
					continue;
				}

				// Counts attempts: a failing item is put back at the tail while this is 10 or
				// less, so from 0 it gets at most 11 tries before being dropped.
				item.iteration++;

				try
				{
					// A cancellation seen here leaves the item queued, keeping its step position
					// for the next Start.
					Execute(item, sc);

					if (isCancellationPending)
						break;

					// Done - remove the item from the queue:
					lock (queue)
						queue.Remove(item);
				}
				catch (OperationCanceledException)
				{
					// Raised for a step marked Cancel or an unresolvable task; the item is dropped
					// without retry.
					lock (queue)
						queue.Remove(item);
				}
				catch (Exception e)
				{
					lock (queue)
					{
						queue.Remove(item);

						if (item.iteration <= 10)
							queue.Add(item); // So we can try the same item again.
					}

					// With other items queued, the worker moves on to them at once instead of
					// pausing.
					if (queue.Count == 1) // If we're just processing this item, then we don't want to lock down the processor+storage.
					{
						for (Int32 i = 0; i < WAIT_TIMEOUT; i++)
						{ // Check if processing was cancelled in between sleeps to minimize the stop-time.
							if (isCancellationPending)
								break;

							Thread.Sleep(WAIT_TIMEOUT);
						}
					}
				}

				TrySaveQueue();

				if (queueChanged != null)
					queueChanged(this, new EventArgs());
			}

			isThreadRunning = false;
		}

		private void Execute(WorkItem item, ScanConnect sc)
		{
			// If the call returns false no step runs, and RunProcesses removes the item as
			// finished.
			if (!sc.DecrementVol())
				return;

			// Resumes at startWithStep, so steps already done, possibly before a restart, are
			// skipped.
			for (Int32 i = item.startWithStep; i < chain.ProcessingSteps.Count; i++) {
				if (item.process.IsCancellationPending)
					break;

				ProcessingStep step = chain.ProcessingSteps[i];
				Task task;

				// A failed resolve is logged with the file name and ends the item through
				// OperationCanceledException.
				try {
					task = ResolveTask(step.Task);
				} catch (Exception task_resolve_error) {
					// Report that the task could not be found:
					String name = new FileInfo(item.process.OriginalFilename).Name;
					log.Append(name, "Application", "Error", task_resolve_error.Message);

					// Don't try any other step:
					throw new OperationCanceledException();
				}

				TaskExecutionParams tep =
					new TaskExecutionParams(item.process, step.Arguments.ToArray(), step.Name);

				try {
					task.Execute(tep);
				} catch (Exception task_exception) {
					// Cancel drops the item, Retry rethrows so RunProcesses requeues it, and any
					// other treatment swallows the error and goes on to the next step.
					switch (step.ErrorTreatment) {
						case ErrorTreatment.Cancel:
							throw new OperationCanceledException();
						case ErrorTreatment.Retry:
							throw task_exception;
					}
				}

				// A step interrupted by cancellation is not counted as done, so it reruns when the
				// item resumes.
				if (!item.process.IsCancellationPending)
					item.startWithStep++;

				// Saving after each step keeps the stored step index current.
				TrySaveQueue();
			}
		}

		private Task ResolveTask(String name)
		{
			TaskResolveEventArgs e = new TaskResolveEventArgs(name);

			// Handlers fill in e.Task; with no handler, or none setting it, the name counts as not
			// found.
			if (taskResolve != null)
				this.taskResolve(this, e);

			if (e.Task == null)
				throw new TaskNotFoundException(name);

			return e.Task;
		}

		// Serializes the work queue to disk.
		private void TrySaveQueue()
		{
			// A fixed decimal separator and encoding keep the file readable by TryLoadQueue
			// whatever the current culture.
			DataTableFormatInfo formatInfo = DataTableFormatInfo.Default;
			formatInfo.NumberFormatInfo.NumberDecimalSeparator = ".";
			formatInfo.Encoding = Encoding.Unicode;

			WorkItem[] items;
			String filename = GetQueueFilename(id);
			DataTable serialized = DataTable.Empty;

			// The list is copied under the lock so the slower serialization runs without holding
			// it.
			lock (queue)
				items = queue.ToArray();

			// One data set per item with six named fields; TryLoadQueue reads them back by the
			// same names.
			foreach (WorkItem item in items) {
				var store = new DataSet(serialized);
				store.DataFields.Add(new DataField(store, "OriginalFilename", item.process.OriginalFilename));
				store.DataFields.Add(new DataField(store, "WatchedPath", item.process.WatchedPath));
				store.DataFields.Add(new DataField(store, "StartWithStep", item.startWithStep));
				store.DataFields.Add(new DataField(store, "Timestamp", item.process.Timestamp));
				store.DataFields.Add(new DataField(store, "Iteration", item.iteration));
				store.DataFields.Add(new DataField(store, "WSI", item.process.Wsi));
				serialized.DataSets.Add(store);
			}

			try {
				serialized.SaveToFile(filename, formatInfo);
			} catch (Exception) { /* Don't care if saving fails, we'll just retry again later. */ }
		}

		// Deserializes the work queue from disk.
		private void TryLoadQueue()
		{
			DataTableFormatInfo formatInfo = DataTableFormatInfo.Default;
			formatInfo.NumberFormatInfo.NumberDecimalSeparator = ".";
			formatInfo.Encoding = Encoding.Unicode;

			String filename = GetQueueFilename(id);
			List<WorkItem> items = new List<WorkItem>();

			try
			{
				// An error partway through keeps the items already added and skips the rest.
				DataTable serialized = DataTable.FromFile(filename, formatInfo);

				foreach (DataSet store in serialized.DataSets) {
					String original_filename = store.DataFields["OriginalFilename"].ToString();
					Int32 start_with_step = (Int32) store.DataFields["StartWithStep"].Number;
					String watched_path = store.DataFields["WatchedPath"].ToString();
					Int32 iteration = (Int32) store.DataFields["Iteration"].Number;
					DateTime timestamp = store.DataFields["Timestamp"].DateTime;
					String wsi = store.DataFields["WSI"].ToString();

					var item = new WorkItem(new ProcessHandle(log, timestamp, watched_path, original_filename) {
						Wsi = wsi
					}, iteration, start_with_step);

					// Added without the lock because this runs from the constructor, before any
					// watcher or worker thread exists.
					queue.Add(item);
				}
			}
			catch (Exception) { /* If there was an error loading the queue, then skip. */ }
		}

		// Serializes the log to disk.
		private void TrySaveLog(String id)
		{
			DataTableFormatInfo formatInfo = DataTableFormatInfo.Default;
			formatInfo.NumberFormatInfo.NumberDecimalSeparator = ".";
			formatInfo.Encoding = Encoding.Unicode;

			String filename = GetLogFilename(id);
			DataTable serialized = DataTable.Empty;

			// The whole log is written each time, one data set per entry.
			foreach (Log.Entry e in log.ToArray()) {
				var store = new DataSet(serialized);
				store.DataFields.Add(new DataField(store, "Timestamp", e.Timestamp));
				store.DataFields.Add(new DataField(store, "Message", e.Message));
				store.DataFields.Add(new DataField(store, "Source", e.Source));
				store.DataFields.Add(new DataField(store, "Status", e.Status));
				store.DataFields.Add(new DataField(store, "Wsi", e.Wsi));
				serialized.DataSets.Add(store);
			}

			try {
				serialized.SaveToFile(filename, formatInfo);
			} catch (Exception) { /* Don't care if saving fails, we'll just retry again later. */ }
		}

		// Deserializes the log from disk.
		private void TryLoadLog(String id)
		{
			DataTableFormatInfo formatInfo = DataTableFormatInfo.Default;
			formatInfo.NumberFormatInfo.NumberDecimalSeparator = ".";
			formatInfo.Encoding = Encoding.Unicode;

			List<Log.Entry> entries = new List<Log.Entry>();
			DateTime timestamp;
			String filename = GetLogFilename(id);

			try {
				DataTable serialized = DataTable.FromFile(filename, formatInfo);

				foreach (DataSet store in serialized.DataSets) {
					timestamp = store.DataFields["Timestamp"].DateTime;
					String message = store.DataFields["Message"].ToString();
					String source = store.DataFields["Source"].ToString();
					String status = store.DataFields["Status"].ToString();
					String wsi = store.DataFields["Wsi"].ToString();
					entries.Add(new Log.Entry(timestamp, wsi, source, status, message));
				}
			} catch (Exception) { /* If there was an error loading the log, then skip. */ }

			// Runs even after a load error, restoring whatever entries were read, possibly none.
			log.Restore(entries.ToArray());
		}

		private String GetQueueFilename(String id)
		{
			// For id "abc" this gives the common application data folder followed by \VMscope\VM
			// Scan Connect\Applications\abc.dat.
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + QUEUE_PATH + "\\" + id + ".dat";
		}

		private String GetLogFilename(String id)
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LOG_PATH + "\\" + id + ".log";
		}

		private Boolean IsAccessible(String wsi)
		{
			// A missing file counts as accessible; otherwise an exclusive write open tests whether
			// another process holds it.
			if (!File.Exists(wsi))
				return true;

			try
			{
				FileStream s = new FileStream(wsi, FileMode.Open, FileAccess.Write, FileShare.None);
				s.Close();
				s.Dispose();
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		private class WorkItem
		{
			/// <summary>
			/// startWithStep is the index of the next chain step to run; iteration counts attempts.
			/// </summary>
			public ProcessHandle process;
			public Int32 startWithStep;
			public Int32 iteration;

			public WorkItem(ProcessHandle process)
			{
				this.process = process;
				this.startWithStep = 0;
				this.iteration = 0;
			}

			public WorkItem(ProcessHandle process, Int32 iteration, Int32 startWithStep)
			{
				this.startWithStep = startWithStep;
				this.iteration = iteration;
				this.process = process;
			}
		}
	}
}
