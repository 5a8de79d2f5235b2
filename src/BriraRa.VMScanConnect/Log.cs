/*
 * Keeps a capped list of timestamped entries, each holding a Wsi value, source, status and
 * message, that several threads can share. Append, Clear, ToArray and SetCapacity lock the entry
 * list. Append and Clear raise Changed after releasing the lock, while SetCapacity raises it only
 * when it dropped entries. When the list is full, the oldest entries go first, so it holds the
 * newest Capacity entries.
 */
using System;
using System.Collections.Generic;
using SharpAccessory;

namespace BriraRa.VMScanConnect
{
	public sealed class Log
	{
		private const string DefaultWarning = "Log.DefaultWarning";
		private const string DefaultError   = "Log.DefaultError";
		private const string DefaultOk      = "Log.DefaultOk";
		
		private EventHandler changed;
		private int capacity;
		/// <summary>
		/// Ordered oldest first; also the lock object for the locked members.
		/// </summary>
		private List <Log.Entry> entries;
		
		public int Capacity
		{
			get
			{
				return this.capacity;
			}
			set
			{
				this.SetCapacity (value);
			}
		}
		
		public event EventHandler Changed
		{
			add
			{
				this.changed += value;
			}
			remove
			{
				this.changed -= value;
			}
		}
		
		public static string Error
		{
			get { return Internals.Strings [Log.DefaultError]; }
		}
		
		public static string Ok
		{
			get { return Internals.Strings [Log.DefaultOk]; }
		}
		
		public static string Warning
		{
			get	{ return Internals.Strings [Log.DefaultWarning]; }
		}
		
		public Log()
		{
			this.entries = new List <Log.Entry>();
			this.capacity = 1000;
		}
		
		public void Append (string wsi, string source, string status, string message)
		{
			lock (this.entries)
			{
				// Makes room for exactly one more entry. With Capacity 1000 and 1000 entries it
				// removes 1, and with 1005 entries it removes 6, leaving 1000 after the add.
				if (this.entries.Count >= this.capacity)
				{
					this.entries.RemoveRange (0, this.entries.Count - this.capacity + 1);
				}
				
				this.entries.Add (new Log.Entry (DateTime.Now, wsi, source, status, message));
			}
			
			// Raised outside the lock on the appending thread, so a UI handler must marshal
			// itself.
			this.RaiseChanged ();
		}
		
		public void Clear()
		{
			lock (this.entries)
			{
				this.entries.Clear();
			}
			
			this.RaiseChanged ();
		}
		
		public Log.Entry[] ToArray()
		{
			lock (this.entries)
			{
				return this.entries.ToArray();
			}
		}
		
		internal void Restore (Log.Entry[] entries)
		{
			Accessory.EnsureNotNull ("entries", entries);
			
			// Adds the entries without locking, trimming to Capacity or raising Changed. A later
			// Append or Capacity change brings the count back within Capacity.
			this.entries.AddRange (entries);
		}
		
		private void RaiseChanged()
		{
			// Copied to a local so that a handler removed on another thread between the check and
			// the call cannot leave a null delegate to invoke.
			EventHandler changed = this.changed;
			
			if (changed != null)
			{
				changed (this, new EventArgs());
			}
		}
		
		private void SetCapacity (int capacity)
		{
			Accessory.CheckArgument ("capacity", capacity, 1, Int32.MaxValue);
			
			this.capacity = capacity;
			
			bool raiseChanged;
			
			lock (this.entries)
			{
				// Lowering Capacity trims at once: 1000 entries with a new Capacity of 600 drops
				// the oldest 400 and raises Changed. Raising Capacity changes nothing and raises
				// nothing.
				if (this.entries.Count > capacity)
				{
					this.entries.RemoveRange (0, this.entries.Count - capacity);
					raiseChanged = true;
				}
				else
				{
					raiseChanged = false;
				}
			}
			
			if (raiseChanged)
			{
				this.RaiseChanged();
			}
		}
		
		public sealed class Entry
		{
			private DateTime timestamp;
			private string message;
			private string source;
			private string status;
			private string wsi;
			
			public string Message
			{
				get
				{
					return this.message;
				}
			}
			
			public string Source
			{
				get
				{
					return this.source;
				}
			}
			
			public string Status
			{
				get
				{
					return this.status;
				}
			}
			
			public DateTime Timestamp
			{
				get
				{
					return this.timestamp;
				}
			}
			
			public string Wsi
			{
				get
				{
					return this.wsi;
				}
			}
			
			public Entry (DateTime timestamp, string wsi, string source, string status, string message)
			{
				this.timestamp = timestamp;
				this.message = message;
				this.source = source;
				this.status = status;
				this.wsi = wsi;
			}
			
			public override string ToString()
			{
				return this.message;
			}
		}
	}
}
