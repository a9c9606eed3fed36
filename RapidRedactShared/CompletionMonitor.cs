using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using OCL_Logging;

namespace RapidRedact
{
	/// <summary>
	/// A ring of _numMsg fixed-size slots in a named shared map, with read and write positions at
	/// its start. The instance listens and reads; senders use the static SendNotification.
	/// </summary>
	public class CompletionMonitor : IDisposable
	{
		/// <summary>
		/// Memory mapped file name - don't change unless we change all comms
		/// </summary>
		private const string _monitorName = @"ObjectiveDocumentStatusUpdateNotifier";
		// The structure of the file is quite simple.
		// The structure is as follows:

		// first int = current read position of messages
		// second int = current write position of messages
		// next chunk of memory are the messages
		// where chunk = _msgSize

		/// <summary>
		/// Position size
		/// </summary>
		private const int _posSize = 4;
		/// <summary>
		/// Message size
		/// </summary>
		private const int _msgSize = 100;
		/// <summary>
		/// Number of messages to be stored (clearly a message will be removed after reading)
		/// </summary>
		private const int _numMsg = 10;
		/// <summary>
		/// Offset to get past the position integers
		/// </summary>
		private const int _msgOffset = _posSize * 2;
		/// <summary>
		/// 100 * 10 + 4 * 2 = 1008 bytes: the two position ints followed by ten 100-byte slots.
		/// </summary>
		private const int _bufferSize = _msgSize * _numMsg + _posSize * 2;
		/// <summary>
		/// Mono keeps a named map within one process: there the map is backed by a file of its name in the temp folder
		/// </summary>
		private static readonly bool _backedByFile = Type.GetType("Mono.Runtime") != null;
		private static string BackingFilePath => Path.Combine(Path.GetTempPath(), _monitorName);
		private MemoryMappedFile _monitor;
		private MemoryMappedViewStream _stream;

		public bool MonitorActive { get; private set; }

		public CompletionMonitor()
		{
			try
			{
				// The listener creates the map if needed. Senders only open it, so a send fails
				// when no listener has created it.
				_monitor = _backedByFile
					? MemoryMappedFile.CreateFromFile(BackingFilePath, FileMode.OpenOrCreate, null, _bufferSize)
					: MemoryMappedFile.CreateOrOpen(_monitorName, _bufferSize);
				_stream = _monitor.CreateViewStream(0, _bufferSize, MemoryMappedFileAccess.ReadWrite);
				// The old positions are only logged; they are reset just below.
				using (var reader = new BinaryReader(_stream, Encoding.UTF8, true))
				{
					_stream.Seek(0, SeekOrigin.Begin);
					int curStart = reader.ReadInt32();
					int curEnd = reader.ReadInt32();
					Log.Verbose(@"starting read " + curStart + @" starting write " + curEnd);
				}
				//always start with a reset - previous owner may have terminated unexpectedly, or we are also listening.
				ResetReadWritePositions();
				MonitorActive = true;
			}
			catch (Exception e)
			{
				Log.Error(e, @"Error in CompletionMonitor constructor");
				MonitorActive = false;
			}
		}

		~CompletionMonitor()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool _disposed = false;

		/// <summary>
		/// The finaliser and Dispose share this path; _disposed makes a second call do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			_stream?.Dispose();
			_monitor?.Dispose();
			MonitorActive = false;
			_disposed = true;
		}

/// <summary>
		/// Read a notification - for use after you have received a signal
		/// </summary>
		/// <returns>empty string if no notification to be read</returns>
		public string GetNotification()
		{
			// "" is returned both when inactive and when empty, so callers cannot tell these
			// apart.
			if (!MonitorActive || !_stream.CanRead)
			{
				return "";
			}
			string notification = "";
			int readPos = 0;
			bool haveNotification = false;
			using (var reader = new BinaryReader(_stream, Encoding.UTF8, true))
			{
				_stream.Seek(0, SeekOrigin.Begin);
				readPos = reader.ReadInt32();
				int writePos = reader.ReadInt32();
				// Equal positions mean the ring is empty. The read position is the last slot read,
				// so the next message is one slot further; from slot 9 it wraps to slot 0.
				if (readPos != writePos)
				{
					// have a notification to read
					readPos++;
					if(readPos >= _numMsg){readPos = 0;} // handle wrapping
					// Slot n starts at 8 + n * 100; for example, slot 3 starts at byte 308.
					_stream.Seek(_msgOffset + (readPos * _msgSize), SeekOrigin.Begin);
					// ReadString expects the length-prefixed UTF-8 form written by
					// BinaryWriter.Write(string).
					notification = reader.ReadString();
					haveNotification = true;
				}
			}

			// Only the int at offset 0 is rewritten, so the sender's write position at offset 4 is
			// left alone.
			if (haveNotification)
			{
				// only need to write back the read position
				using (var writer = new BinaryWriter(_stream, Encoding.UTF8, true))
				{
					_stream.Seek(0, SeekOrigin.Begin);
					writer.Write(readPos);
					writer.Flush();
				}
			}

			return notification;
		}

		/// <summary>
		/// Send a notification
		/// </summary>
		/// <param name="notification"></param>
		/// <param name="requireListener">If true, exception if no listener - so we can offer to launch one</param>
		/// <returns></returns>
		public static bool SendNotification(string notification, bool requireListener)
		{
			// Returns false when the map is missing, when the view is not writable, or on any
			// error. A missing map is logged only when requireListener is set.
			Log.Verbose(@"SendNotification");
			try
			{
				using (MemoryMappedFile monitor = _backedByFile
					? MemoryMappedFile.CreateFromFile(BackingFilePath, FileMode.Open, null, _bufferSize)
					: MemoryMappedFile.OpenExisting(_monitorName))
				using (var stream = monitor.CreateViewStream(0, _bufferSize, MemoryMappedFileAccess.ReadWrite))
				{
					if (!stream.CanWrite)
					{
						return false;
					}
					int writePos;
					using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
					{
						// The write position is the second int, at offset 4.
						stream.Seek(_posSize, SeekOrigin.Begin);
						writePos = reader.ReadInt32();
					}

					using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
					{
						// Advances to the next slot and wraps 9 to 0, matching the reader's wrap.
						writePos++;
						if (writePos >= _numMsg)
						{
							writePos = 0;
						}
						// first write the position
						stream.Seek(_posSize, SeekOrigin.Begin);
						writer.Write(writePos);
						writer.Flush();
						// then write the message (so send / listen don't T together)
						stream.Seek(_msgOffset + (writePos * _msgSize), SeekOrigin.Begin);
						writer.Write(notification);
						writer.Flush();
						return true;
					}
				}
			}
			catch (FileNotFoundException e)
			{
				if (requireListener)
				{
					Log.Error(e, @"Error during SendNotification. MappedFile not open");
				}
			}
			catch (Exception e)
			{
				Log.Error(e, @"Error during SendNotification");
			}

			return false;
		}

		private void ResetReadWritePositions()
		{
			Log.Verbose(@"Reset read write positions");
			if (!_stream.CanWrite)
			{
				return;
			}
			using (var writer = new BinaryWriter(_stream, Encoding.UTF8, true))
			{
				_stream.Seek(0, SeekOrigin.Begin);
				// Both positions at zero mean the ring is empty.
				writer.Write(0);
				writer.Write(0);
				writer.Flush();
			}
		}
	}
}
