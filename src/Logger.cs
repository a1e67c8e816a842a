/*
 * Timestamped lines from any thread go into a blocking queue, and one background task appends them
 * to a per-day text file under Globals.LogDirectory. Dispose stops intake and waits for the task
 * to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace FenmeRix
{
	public class Logger : IDisposable
	{
		private readonly BlockingCollection<string> queue = new BlockingCollection<string>();
		private readonly Task task;

		public Logger()
		{
			this.task = Task.Run(this.Run);
		}

		/// <summary>
		/// Type initialisation creates this shared logger, which starts its worker task.
		/// </summary>
		public static Logger instance = new Logger();

		public void Log(string message)
		{
			this.queue.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + " " + message);
		}

		private void Run()
		{
			while (!this.queue.IsCompleted)
			{
				string str;
				// The timeout returns control to the loop so IsCompleted is checked again even
				// when nothing arrives.
				if (this.queue.TryTake(out str, TimeSpan.FromSeconds(60.0)))
					this._Log(str + Environment.NewLine);
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string str in this.queue.GetConsumingEnumerable())
				stringBuilder.AppendLine(str);
			this._Log(stringBuilder.ToString());
		}

		private void _Log(string message)
		{
			// The file name uses the write time, not the message timestamp.
			// A write that fails (file locked, folder gone) loses its message but not the worker.
			try { File.AppendAllText(Globals.LogDirectory + DateTime.Now.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + ".txt", message); }
			catch (IOException) { }
		}

		public void Dispose()
		{
			this.queue.CompleteAdding();
			// The task must finish before the queue is disposed, because the worker still reads
			// from it.
			this.task.Wait();
			this.task.Dispose();
			this.queue.Dispose();
		}
	}
}
