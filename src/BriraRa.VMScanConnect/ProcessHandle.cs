/*
 * Holds the state of one item: the Log to report to (must not be null), its watched path, its Wsi,
 * its original file name, a timestamp and a cancellation flag that callers can set. The first
 * constructor stamps the current time and uses wsi as the original file name. The second takes the
 * given time and starts Wsi from the file name. Only Wsi and IsCancellationPending have setters.
 */
using System;
using SharpAccessory;

namespace BriraRa.VMScanConnect
{
	public class ProcessHandle
	{
		private bool isCancellationPending;
		private string wsi;
		private string originalFilename;
		private DateTime timestamp;
		private string watchedPath;
		private Log log;
		
		public virtual bool IsCancellationPending
		{
			get
			{
				return this.isCancellationPending;
			}
			set
			{
				this.isCancellationPending = value;
			}
		}
		
		public virtual string Wsi
		{
			get
			{
				return this.wsi;
			}
			set
			{
				this.wsi = value;
			}
		}
		
		public virtual Log Log
		{
			get
			{
				return this.log;
			}
		}
		
		public virtual string OriginalFilename
		{
			get
			{
				return this.originalFilename;
			}
		}
		
		public virtual DateTime Timestamp
		{
			get
			{
				return this.timestamp;
			}
		}
		
		public virtual string WatchedPath
		{
			get
			{
				return this.watchedPath;
			}
		}
		
		public ProcessHandle (Log log, string watchedPath, string wsi)
		{
			Accessory.EnsureNotNull ("log", log);
			
			this.watchedPath = watchedPath;
			this.log = log;
			this.wsi = wsi;
			this.isCancellationPending = false;
			this.timestamp = DateTime.Now;
			this.originalFilename = wsi;
		}
		
		public ProcessHandle (Log log, DateTime timestamp, string watchedPath, string originalFilename)
		{
			Accessory.EnsureNotNull ("log", log);
			
			this.originalFilename = originalFilename;
			this.watchedPath = watchedPath;
			this.timestamp = timestamp;
			this.log = log;
			this.isCancellationPending = false;
			this.wsi = originalFilename;
		}
	}
}
