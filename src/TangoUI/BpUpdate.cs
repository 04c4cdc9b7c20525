namespace TangoUI
{
	using System;
	using ElsaFen;
	using ElsaFen.KadenzDKA.BootServices;
	using ElsaFen.BpControl;
	using System.IO.Ports;

	#region ProgressEventArgs

	/// <summary>
	/// Provide data for the event <see cref="TangoUI.BpUpdate.OnProgressUpdateHandler"/>.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Used when no maximum is passed to the constructor.
		/// </summary>
		private const int _defaultMaxValue = 100;

		/// <summary>
		/// Construct the object.
		/// </summary>
		/// <param name="p">The progress data.</param>
		/// <param name="r">The progress result.</param>
		public ProgressEventArgs(int p, ProgressResults r)
		{
			_CurrentValue = p;
			_result = r;
			_error = null;
		}

		/// <summary>
		/// Construct the object.
		/// </summary>
		/// <param name="p">The progress data.</param>
		/// <param name="r">The progress result with error.</param>
		/// <param name="e">The error.</param>
		public ProgressEventArgs(int p, ProgressResults r, Exception e)
		{
			_CurrentValue = p;
			_result = r;
			_error = e;
		}

		/// <summary>
		/// Construct the object.
		/// </summary>
		/// <param name="p">The progress data.</param>
		/// <param name="aMaxValue">The maximum value of the progress bar.</param>
		/// <param name="r">The progress result.</param>
		public ProgressEventArgs(int p, int aMaxValue, ProgressResults r)
			: this(p, r)
		{
			_MaxValue = aMaxValue;
		}

		/// <summary>
		/// Construct the object.
		/// </summary>
		/// <param name="p">The progress data.</param>
		/// <param name="aMaxValue">The maximum value of the progress bar.</param>
		/// <param name="r">The progress result with error.</param>
		/// <param name="e">The error.</param>
		public ProgressEventArgs(int p, int aMaxValue, ProgressResults r, Exception e)
			: this(p, r, e)
		{
			_MaxValue = aMaxValue;
		}


		private int _MaxValue = _defaultMaxValue;
		/// <summary>
		/// Gets/Sets the current progress date.
		/// </summary>
		public int CurrentValue
		{
			get{ return _CurrentValue; }
			set{ _CurrentValue = value; }
		}
	    private int _CurrentValue;

		/// <summary>
		/// Gets/Sets the maximum value of the progress bar.
		/// </summary>
		public int MaxValue
		{
			get{ return _MaxValue; }
			set{ _MaxValue = value; }
		}

		/// <summary>
		/// Gets/sets the progress result.
		/// </summary>
		public ProgressResults Result
		{
			get { return _result; }
			set { _result = value; }
		}
		private ProgressResults _result;

		/// <summary>
		/// Gets/Sets the progress text message.
		/// </summary>
		public string Text
		{
			get { return FText; }
			set { FText = value; }
		}
		private string FText = String.Empty;

		/// <summary>
		/// Gets/sets the error exception.
		/// </summary>
		public Exception Error
		{
			get { return _error; }
			set { _error = value; }
		}
	    private Exception _error;
	}

	#endregion

	/// <summary>
	/// Update BP module firmware.
	/// </summary>
	public class BpUpdate
	{
		/// <summary>
		/// This must match the 256L divisor in LoadHexFile.
		/// </summary>
		private static readonly int cPageSize = 256;

		/// <summary>
		/// Construct the object.
		/// </summary>
		/// <param name="aOnProgressEventHandler">The progress event handler.</param>
		/// <param name="aPortName">The port name.</param>
		public BpUpdate(ProgressEventHandler aOnProgressEventHandler, string aPortName)
		{
			FOnProgressUpdateHandler = aOnProgressEventHandler;
		    FHexFile = new IntelHexFileParser {ProgressEvent = DoOnLoadHexFileProgress};

		    // The port is created at 9600 baud but not opened here.
		    FSerialPort = new SerialPort(aPortName, 9600, Parity.None, 8);
		    FKadenzBootloader = new KadenzDKABootServices(DoOnSendReceive);
		    FKadenzBootloader.BootProgressEvent += DoOnBootProgress;
		}

		/// <summary>
		/// Destruct the object.
		/// </summary>
		~BpUpdate()
		{
			Dispose(false);
		}
		
		/// <summary>
		/// Public interface for releasing unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Releasing unmanaged resources.
		/// </summary>
		/// <param name="aIsDisposing"><c>true</c> when it is releasing unmanaged resources.</param>
		protected virtual void Dispose(bool aIsDisposing)
		{
			try
			{
				// The flag makes repeated Dispose calls do nothing.
				if (!this.FIsDisposed)
				{
					// The port is closed only on an explicit Dispose. The finalizer path does not
					// touch other managed objects.
					if (aIsDisposing)
					{
						if (this.FSerialPort != null && this.FSerialPort.IsOpen)
                        {
                            this.FSerialPort.Close();
                        }
					}
					FIsDisposed = true;
				}
			}
			catch 
			{
				throw;
			}
		}

		/// <summary>
		/// Send bootloader mode command.
		/// </summary>
		/// <returns>true if the unit is waiting for the boot command.</returns>
		public bool EnterBootloader()
		{
			if (FSerialPort == null)
	        {
	            return false;
	        }
			// Entering the bootloader is done at 9600 baud. IsInBootloaderMode then switches the
			// port to 57600, so that call must come after this one.
			if (FSerialPort.BaudRate != 9600)
	        {
	            FSerialPort.BaudRate = 9600;
	        }

            if (!FSerialPort.IsOpen)
            {
                FSerialPort.Open();
            }

            // Two copies of the command are written before the wait. Any 0x50 among the replies
            // counts as success.
            FSerialPort.Write(smiCommandConstants.cCommandEnterBootloadMode, 0, smiCommandConstants.cCommandEnterBootloadMode.Length);
            FSerialPort.Write(smiCommandConstants.cCommandEnterBootloadMode, 0, smiCommandConstants.cCommandEnterBootloadMode.Length);

            // The device is polled in a busy loop for up to 1000 ms.
            smiTickCountTimer timer = new smiTickCountTimer(1000, TickCountTimerStatus.NeverExpire);

            timer.Restart();
		    const byte cEnterBootloaderResultByte = 0x50;
            while (!timer.IsExpired())
			{
                if (0 < FSerialPort.BytesToRead)
				{
					byte[] buffer = new byte[10];
					int count = FSerialPort.BytesToRead;
					// Reads are taken in chunks of at most 10 bytes to fit the buffer. The rest is
					// picked up on the next pass of the loop.
					if (count > 10)
					{
						count = 10;
					}
					count = FSerialPort.Read(buffer, 0, count);
					for (int i = 0; i < count; i++)
					{
						if (buffer[i] == cEnterBootloaderResultByte)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private ProgressResults BootProgrammingResultToProgressResults(ProgrammingResults aResult)
		{
			ProgrammingResults r = aResult;
			switch (r)
			{
				case ProgrammingResults.Cancelled:
					return ProgressResults.Cancelled;
				case ProgrammingResults.Done:
					return ProgressResults.Done;
				case ProgrammingResults.Error:
					return ProgressResults.Error;
				case ProgrammingResults.Loaded:
					return ProgressResults.Loaded;
				case ProgrammingResults.Skipped:
					return ProgressResults.Skipped;
			}
			// Any result not listed above maps to Initialize.
			return ProgressResults.Initialize;
		}

		private void DoOnProgress(object aSender, ProgressEventArgs e)
		{
			// The handler is copied to a local so it cannot change between the null check and the
			// call.
			ProgressEventHandler aOnProgress = FOnProgressUpdateHandler;
			if (aOnProgress != null)
            {
                aOnProgress(this, e);
            }
        }

		private void DoOnLoadHexFileProgress(object aSender, IntelHexFileEventArgs e)
		{
			// Only every 100th line is reported, which keeps the number of UI events down. Line 0
			// also passes this test.
			if (e.LineNum % 100 != 0)
			{
				return;
			}
			// Percent of a fixed line count, plus one so the first report is above zero. The
			// multiplication comes before the division so integer math keeps the precision. For
			// example, line 7900 gives 1 + 790000 / 15877 = 1 + 49 = 50. A file with more than
			// 15877 lines reports more than 100.
			FProgressEventArgsLoadHexFile.CurrentValue = 1 + e.LineNum * 100 / cHexFileLineCount;
			if (string.IsNullOrEmpty( FProgressEventArgsLoadHexFile.Text))
            {
                FProgressEventArgsLoadHexFile.Text = tmdCommonText.LoadBpFirmware;
            }
			// This cast relies on the hex parser's result values having the same numbers as
			// ProgressResults.
			FProgressEventArgsLoadHexFile.Result = (ProgressResults) e.Result;
			DoOnProgress(aSender, FProgressEventArgsLoadHexFile);
		}

		private void DoOnBootProgress(object sender, BootProgrammingEventArgs e)
		{
			ProgressEventHandler aOnProgress = FOnProgressUpdateHandler;
			// FProgressEventArgs is shared with LoadHexFile, which sets MaxValue to 100. It is set
			// back to 992 here before reporting pages, and CurrentValue carries the page number.
			FProgressEventArgs.MaxValue = 992;
			if (aOnProgress != null)
			{
				FProgressEventArgs.CurrentValue = e.PageNum;
				FProgressEventArgs.Result = BootProgrammingResultToProgressResults(e.Result);
				FProgressEventArgs.Error = e.Error;
				aOnProgress(this, FProgressEventArgs);
			}
		}

		/// <summary>
		/// Check whether the unit is in bootloader mode or not.
		/// </summary>
		/// <returns>true if the unit is in bootloader mode.</returns>
		public bool IsInBootloaderMode()
		{
            if ((FSerialPort == null) || (FKadenzBootloader == null))
            {
                return false;
            }
            if (FSerialPort.BaudRate != 57600)
            {
                FSerialPort.BaudRate = 57600;
            }
            if (!FSerialPort.IsOpen)
            {
                FSerialPort.Open();
            }
			return FKadenzBootloader.InBootMode();
		}

		/// <summary>
		/// Leave bootloader mode.
		/// </summary>
		/// <returns>true if the unit leaves bootloader mode.</returns>
		public bool LeaveBootloadMode()
		{
            if ((FSerialPort == null) || (FKadenzBootloader == null))
            {
                return true;
            }
            if (!FSerialPort.IsOpen)
            {
                FSerialPort.Open();
            }
			FKadenzBootloader.BootRestart();
	        // Success here means that, after the restart, the device no longer reports boot mode.
	        return !FKadenzBootloader.InBootMode();
        }

		/// <summary>
		/// Load Intel Hex file from file.
		/// </summary>
		/// <param name="aFilename">The filename of the Intel Hex file.</param>
		/// <returns>true if the Hex file is loaded correctly.</returns>
		public bool LoadHexFile(string aFilename)
		{
			FProgressEventArgs.Text = tmdCommonText.TitleLoadingBpFile;
			FProgressEventArgs.MaxValue = 100;
			FProgressEventArgs.CurrentValue = 0;
			FProgressEventArgs.Result = ProgressResults.Initialize;
			DoOnProgress(this, FProgressEventArgs);
			this.FHexFile.LoadHexFile(aFilename);
			// An end address at or below the start means nothing usable was loaded. In that case
			// the page count is 0 and the method returns false.
			if (this.FHexFile.HexFileEndAddr > this.FHexFile.HexFileStartAddr)
			{
				// Byte span divided by the 256-byte page size, and any partial last page is
				// dropped. For example, a span of 1000 gives 3.
				this.FHexFilePageCount = (this.FHexFile.HexFileEndAddr - this.FHexFile.HexFileStartAddr) / 256L;
				FProgressEventArgs.Text = tmdCommonText.TitleProcessingBpFile;
				FProgressEventArgs.MaxValue = 100;
				FProgressEventArgs.CurrentValue = 50;
				FProgressEventArgs.Result = ProgressResults.Initialize;
				return true;
			}
			this.FHexFilePageCount = 0L;
			return false;
		}

		/// <summary>
		/// Update firmware of the unit.
		/// </summary>
		public bool UpdateFirmware()
		{
            if ((FSerialPort == null) || (FKadenzBootloader == null))
            {
                return true;
            }
            if (!FSerialPort.IsOpen)
            {
                FSerialPort.Open();
            }
            return FKadenzBootloader.BootLoadCode(this.FHexFile);
        }

		private System.Collections.Generic.List<byte> DoOnSendReceive(byte[] bootData, int timeOutMilliSeconds)
		{

			System.Collections.Generic.List<byte> received = new System.Collections.Generic.List<byte>();
			byte[] buffer = new byte[10];
			int count = 0;
			FSerialPort.Write(bootData, 0, bootData.Length);
			// The wait is never shorter than 100 ms, whatever the caller asks for.
			if (timeOutMilliSeconds < 100)
			{
				timeOutMilliSeconds = 100;
			}
			System.DateTime startTime = System.DateTime.Now;
			System.DateTime endTime = startTime.AddMilliseconds(timeOutMilliSeconds);
			while (System.DateTime.Now.CompareTo(endTime) <= 0)
			{
				if (0 < FSerialPort.BytesToRead)
				{
					count = FSerialPort.BytesToRead;
					if (count > 10)
					{
						count = 10;
					}
					count = FSerialPort.Read(buffer, 0, count);
					for (int i = 0; i < count; i++)
					{
						received.Add(buffer[i]);
					}
				}
				// The reply counts as complete once at least as many bytes have arrived as were
				// sent. Bytes past that point stay in the port buffer. On timeout, whatever has
				// arrived is returned, and this may be empty.
				if (received.Count >= bootData.Length)
				{
					return received;
				}
			}
			return received;
		}

		/// <summary>
		/// Gets/sets the event handler for <see cref="TangoUI.ProgressEventArgs"/>.
		/// </summary>
		public ProgressEventHandler OnProgressUpdateHandler
		{
			get { return FOnProgressUpdateHandler; }
			set { FOnProgressUpdateHandler = value; }
		}

		/// <summary>
		/// Intel Hex File for bootloader.
		/// </summary>
		private IntelHexFileParser FHexFile;
		/// <summary>
		/// HEX files page count.
		/// </summary>
		private long FHexFilePageCount;
		/// <summary>
		/// Serial port to communicate with the BP module.
		/// </summary>
		private SerialPort FSerialPort;
		/// <summary>
		/// Bootloader.
		/// </summary>
		private KadenzDKABootServices FKadenzBootloader;
		/// <summary>
		/// Progress update handler.
		/// </summary>
		private ProgressEventHandler FOnProgressUpdateHandler;

		private bool FIsDisposed;
		/// <summary>
		/// One instance is reused for every event, so handlers receive the same object each time
		/// and see its values change.
		/// </summary>
		private readonly ProgressEventArgs FProgressEventArgs = new ProgressEventArgs(0, 992, ProgressResults.Initialize);
		private readonly ProgressEventArgs FProgressEventArgsLoadHexFile = new ProgressEventArgs(0, 100, ProgressResults.Initialize);
		private static readonly int cHexFileLineCount = 15877;
	}
}
