// Stand-in for BriraRa.Tools.Logging: loggers that write timestamped lines to standard error.
using System;

namespace BriraRa.Tools.Logging
{
	public sealed class LogManager
	{
		private static readonly LogManager instance = new LogManager();

		public static LogManager Instance()
		{
			return instance;
		}

		public Logger<T> GetLogger<T>()
		{
			return new Logger<T>();
		}
	}

	public sealed class Logger<T>
	{
		public void Info(string message)
		{
			Write("INFO", message);
		}

		public void Error(Exception exception, bool withStackTrace)
		{
			Write("ERROR", withStackTrace ? exception.ToString() : exception.Message);
		}

		private static void Write(string level, string message)
		{
			Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, typeof(T).Name, message);
		}
	}
}
