using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NetCommonLib;

namespace NetDataLib {
    /// <summary>
    /// This is a transmit job description. No handling of job description is performed here.
    /// Content is sent verbatim and is received verbatim with respect to bytes, floats, ints, and doubles.
    /// </summary>
    public class DataTransmitJob {
		private static long       mAccumulatedSendCounter              = 0;
		private static long       mAccumulatedLatencyLogCounter        = 0;
        private static long       mAccumulatedDuplicateLogCounter      = 0;
        private static bool       mLatencyLogFormatHeaderPrinted       = false;

		private DataPacketDelegate mOnProcessReceivedDataDelegate      = null;
		private DataPacketDelegate mOnSendDataCallbackDelegate         = null;
        private RawDataPacketDelegate mOnSendRawDataCallbackDelegate   = null;
		private RetrieveContentsDataDelegate mOnSendDataFetchDelegate  = null;
		private ContentsData      mSendData                            = null;
		private JobData           mJobData                             = null;
		private FormatterType     mContentFormatterType                = FormatterType.OCTET_STREAM;
		private List<DataPacket>  mReceivedDataQueue                   = null;
        private long              mFirstSendTick                       = 0;
		private long              mLastSendTick                        = 0;
		private long              mNumberOfSendErrors                  = 0;
		private long              mTotalNumberOfSendErrors             = 0;
		private long              mFirstReceiveTick                    = 0;
		private long              mLastReceiveTick                     = 0;
		private long              mExpectedReceivedCounter             = -1;
		private long              mNumberOfReceiveErrors               = 0;
        private long              mTicksBetweenSendAndReceive          = long.MaxValue;
		private long              mTotalNumberOfReceiveErrors          = 0;
        private long              mMaxLatencyLogEntries                = 0;
        private long              mMaxDuplicateLogEntries              = 100;
        private long              mThresholdBeforeLoggingLatencyReceiveTime = long.MaxValue;
        private long              mThresholdBeforeLoggingLatencyProcessTime = long.MaxValue;
        private long              mPacketStatisticsLogInterval              = long.MaxValue;
        private long              mLastPacketStatisticsLogTick              = 0;
        private long              mLargestReceiveLatencySinceLastStatisticsLogEntry              = 0;
        private long              mLargestProcessLatencySinceLastStatisticsLogEntry              = 0;
        private long              mGuiRequest4DataSinceLastStatisticsLogEntry                    = 0;
        private long              mNumberOfSynchronousReceivesSinceLastStatisticsLogEntry        = 0;
		private bool              mReceiveAsynchronously               = false;
		private bool              mResetInProgress                     = false;
        private bool              mPerformResend                       = false;

        public IncorrectPacketNo  mNotifyWhenPackageLoss               = null;

		public DataTransmitJob(string aUniqueId,
                               DataPacketDelegate aOnSendDataCallbackDelegate,
                               RetrieveContentsDataDelegate aOnSendDataFetchDelegate,
							   DataPacketDelegate aOnProcessReceivedDataDelegate,
							   FormatterType aFormatterType,
                               bool aSendOnChange,
                               int aSendInterval,
                               bool aReceiveAsynchronously,
                               RawDataPacketDelegate aOnSendSimDataCallbackDelegate = null) {
			mJobData                          = new JobData();
			mJobData.mName                    = aUniqueId;
			mJobData.mSendOnChange            = aSendOnChange;
			mJobData.mSendInterval            = aSendInterval;
			mJobData.mReceiveCounter          = 0;
			mJobData.mReceiveTotalCounter     = 0;
			mJobData.mSendCounter             = 0;
			mJobData.mSendTotalCounter        = 0;
            mJobData.mJobsTotalCounter        = 0;
			mContentFormatterType             = aFormatterType;
			mOnSendDataFetchDelegate          = aOnSendDataFetchDelegate;
			mOnProcessReceivedDataDelegate    = aOnProcessReceivedDataDelegate;
			mOnSendDataCallbackDelegate       = aOnSendDataCallbackDelegate;
            mOnSendRawDataCallbackDelegate    = aOnSendSimDataCallbackDelegate;
			mReceivedDataQueue                = new List<DataPacket>();
			mFirstSendTick                    = 0;
			mLastSendTick                     = 0;
			mNumberOfSendErrors               = 0;
			mTotalNumberOfSendErrors          = 0;
			mFirstReceiveTick                 = 0;
			mLastReceiveTick                  = 0;
			mExpectedReceivedCounter          = -1;
			mNumberOfReceiveErrors            = 0;
            mTicksBetweenSendAndReceive       = long.MaxValue;
			mTotalNumberOfReceiveErrors       = 0;
			mReceiveAsynchronously            = aReceiveAsynchronously;
			mResetInProgress                  = false;
            mThresholdBeforeLoggingLatencyReceiveTime = HostNameInfo.GetAppSettingOrDefaultLong("ThresholdBeforeLoggingLatencyReceiveTime", long.MaxValue);
            mThresholdBeforeLoggingLatencyProcessTime = HostNameInfo.GetAppSettingOrDefaultLong("ThresholdBeforeLoggingLatencyProcessTime", long.MaxValue);
            mMaxLatencyLogEntries                     = HostNameInfo.GetAppSettingOrDefaultLong("MaxLatencyLogEntries", 0);
            mMaxDuplicateLogEntries                   = HostNameInfo.GetAppSettingOrDefaultLong("MaxDuplicateLogEntries", 100);
            mPacketStatisticsLogInterval              = HostNameInfo.GetAppSettingOrDefaultLong("PacketStatisticsLogInterval", long.MaxValue);
            mLastPacketStatisticsLogTick              = 0;
			mLargestReceiveLatencySinceLastStatisticsLogEntry = 0;
            mLargestProcessLatencySinceLastStatisticsLogEntry = 0;
            mGuiRequest4DataSinceLastStatisticsLogEntry       = 0;
            mNumberOfSynchronousReceivesSinceLastStatisticsLogEntry = 0;
            // The static flag makes the format headers print once per process, showing the
            // threshold values of the first job created. It is not synchronized, so jobs
            // constructed at the same time on different threads can both print it.
            if (!mLatencyLogFormatHeaderPrinted) {
                mLatencyLogFormatHeaderPrinted = true;
                ClientWarningManager.get().addDataToLocalLog("DataTransmitJob Relative packet latency logging is enabled. Latency threshold at receive time before adding to incoming queue (mSec): " + mThresholdBeforeLoggingLatencyReceiveTime + ". Latency threshold at process time when fetching from incoming queue (mSec): " + mThresholdBeforeLoggingLatencyProcessTime + ". Message format 'DTJPacketLatency: JobDataName, ThreadID, SendersPacketCounter, ReceiveCounter, ExtraLatencyComparedToReference(mSec), TimeSinceLastReceive(mSec), RawPacketDataSize, ResetInProgress'.");
                ClientWarningManager.get().addDataToLocalLog("DataTransmitJob packet statistics logging is enabled. Minimum log interval (mSec): " + mPacketStatisticsLogInterval + ". Message format 'DTJPacketStatistics: JobDataName, ThreadID, NumberOfReceives, TotalNumberOfReceives, AverageTimeBetweenReceives, ReceiveErrorCount, TotalReceiveErrorCount, LargestReceiveLatencySinceLastLogEntry, LargestProcessLatencySinceLastLogEntry, AccumulatedLatencyLogCounter, NumberOfSynchronousReceivesSinceLastStatisticsLogEntry, GuiRequest4DataSinceLastLogEntry'.");
            }
		}

		public void 
		AddTransportationLink(DataPacketDelegate aTransport) {
			mOnSendDataCallbackDelegate += aTransport;
            // A new link may connect to a peer in any state. Clearing the expected counter and
            // forcing a full resend makes both ends restart their sequence from zero.
            mExpectedReceivedCounter = -1;
            mPerformResend = true;
            ResetStatistics();
		}

        public void
        AddTransportationLink(RawDataPacketDelegate aTransport) {
            mOnSendRawDataCallbackDelegate += aTransport;
            mExpectedReceivedCounter = -1;
            mPerformResend = true;
            ResetStatistics();
        }

		public DataPacketDelegate
		GetDataPacketDelegate() { 
			return mOnProcessReceivedDataDelegate; 
		}

		public double 
		GetActualReceiveFrequency() {
			if (0 == mJobData.mReceiveCounter)
				return 0; 
			else
				return (mJobData.mReceiveCounter * 1000.0) / (StopwatchMilliseconds() - mFirstReceiveTick); 
		}

		public double 
		GetActualSendFrequency() {
			if (0 == mJobData.mSendCounter)
				return 0; 
			else
				return (mJobData.mSendCounter * 1000.0) / (StopwatchMilliseconds() - mFirstSendTick); 
		}

        public long
        GetAverageTimeBetweenReceives() {
            // -1 means no data: no receives yet, or all receives happened in the same millisecond.
            if (mJobData.mReceiveCounter <= 0)
                return -1;
            else {
                long elapsedTime = mLastReceiveTick - mFirstReceiveTick;
                if (0 == elapsedTime)
                    return -1;
                else
                    return elapsedTime / (mJobData.mReceiveCounter - 1); // n receives span n - 1 intervals
            }
        }

		public FormatterType 
		GetFormatterType() { 
			return mContentFormatterType; 
		}

		public JobData 
		GetJobData() { 
			return mJobData; 
		}

		public long 
		GetNumberOfReceives() { 
			return mJobData.mReceiveCounter; 
		}

		public long 
		GetReceiveErrorCount() { 
			return mNumberOfReceiveErrors; 
		}

		public long 
		GetSendErrorCount() { 
			return mNumberOfSendErrors; 
		}

		public long 
		GetTimeSinceLastReceive() {
			if (mLastReceiveTick <= 0)
				return -1;
			else
				return StopwatchMilliseconds() - mLastReceiveTick;
		}

        public long
        GetTimeToNextSendAll() {
            // A negative send interval disables periodic sending and gives -1. A zero result means
            // a send is due now.
            if (mJobData.mSendInterval < 0)
                return -1;
            else {
                long ticksSinceLastSend = StopwatchMilliseconds() - mLastSendTick;
                if (ticksSinceLastSend > mJobData.mSendInterval)
                    return 0;
                else
                    return mJobData.mSendInterval - ticksSinceLastSend;
            }
        }

        /// <summary>
        /// Makes the next send a full resend of ALL previously sent data, e.g. after the transmit job was removed from and readded to a transmit job list.
        /// </summary>
        public void
        ResendNextTime() {
            mPerformResend = true;
        }

		public long 
		GetTotalNumberOfReceives() { 
			return mJobData.mReceiveTotalCounter; 
		}

		public long 
		GetTotalReceiveErrorCount() { 
			return mTotalNumberOfReceiveErrors; 
		}

		public long 
		GetTotalSendErrorCount() { 
			return mTotalNumberOfSendErrors; 
		}

		public DataPacketDelegate 
		GetTransportationLink() { 
			return mOnSendDataCallbackDelegate; 
		}

		public virtual string 
		GetUniqueId() { 
			return mJobData.mName; 
		}

		public void 
		Receive(DataPacket aPacket) {
            // Latency is measured relative to the smallest send-to-receive gap seen so far. This
            // means the sender's and receiver's clocks do not need to match; only the extra delay
            // over that best case is reported. Example: a best gap of 40 ms and a current gap of
            // 55 ms give an extra latency of 15 ms.
            if (mAccumulatedLatencyLogCounter <= mMaxLatencyLogEntries && aPacket.mJobData != null && aPacket.mJobData.mTimeOfLastSend > 0) {
                long relativeTicksSinceLastSend = StopwatchMilliseconds() - aPacket.mJobData.mTimeOfLastSend;
                if (mTicksBetweenSendAndReceive > relativeTicksSinceLastSend)
                    mTicksBetweenSendAndReceive = relativeTicksSinceLastSend; // Lowest possible latency -> this is used as reference by which we compare current packets latency, i.e. ordinary latency = 0 ticks
                // The first few receives are skipped so the minimum reference can settle before
                // extra latency is measured.
                if (mJobData.mReceiveCounter > 5) { // Give it some time to settle for best reference.
                long currentExtraLatency = relativeTicksSinceLastSend - mTicksBetweenSendAndReceive;
                    if (currentExtraLatency > mLargestReceiveLatencySinceLastStatisticsLogEntry)
                        mLargestReceiveLatencySinceLastStatisticsLogEntry = currentExtraLatency;
                    if (currentExtraLatency > mThresholdBeforeLoggingLatencyReceiveTime) {
                        // The static log counter is shared by all jobs. One final notice is
                        // written when it equals the maximum; after that the outer check fails and
                        // latency tracking stops entirely. This includes the largest-latency
                        // statistics.
                        if (mAccumulatedLatencyLogCounter < mMaxLatencyLogEntries) {
                            ClientWarningManager.get().addDataToLocalLog("DTJPacketLatency@ReceiveTime: " + GetUniqueId() + ", " + Thread.CurrentThread.ManagedThreadId + ", " + aPacket.mJobData.mSendCounter + ", " + GetNumberOfReceives() + ", " + currentExtraLatency + ", " + GetTimeSinceLastReceive() + ", " + (aPacket.mContentsData != null && aPacket.mContentsData.mData != null ? aPacket.mContentsData.mData.Length : 0) + ", " + mResetInProgress);
                        } else if (mAccumulatedLatencyLogCounter == mMaxLatencyLogEntries) {
                            ClientWarningManager.get().addDataToLocalLog("Maximum number of latency log reports as specified in app.config file reached (" + mMaxLatencyLogEntries + "). Latency logging will now cease.");
                        }
                        mAccumulatedLatencyLogCounter++;
                    }
                }
            }
			if (!mReceiveAsynchronously) {
				ProcessPacket(aPacket);
                mNumberOfSynchronousReceivesSinceLastStatisticsLogEntry++;
            }
			else {
                lock (mReceivedDataQueue) {
                    // The queue is kept sorted by the sender's global mJobsTotalCounter, so
                    // ProcessBufferedData drains packets in send order even when they arrive out
                    // of order. A negative result is the bitwise complement of the insertion
                    // point; an equal key returns that entry's index, so a duplicate counter is
                    // inserted in front of the existing one.
                    int insertIndex = mReceivedDataQueue.BinarySearch(aPacket, mPacketComparer);
                    if (insertIndex < 0)
                        insertIndex = ~insertIndex;
                    mReceivedDataQueue.Insert(insertIndex, aPacket);
                }
			}
		}

        public void
        ProcessBufferedData() {
            mGuiRequest4DataSinceLastStatisticsLogEntry++;
            long ticks = StopwatchMilliseconds();
            // The default interval is long.MaxValue, so statistics are never logged unless the
            // setting is configured.
            if (mPacketStatisticsLogInterval < ticks - mLastPacketStatisticsLogTick) {
                ClientWarningManager.get().addDataToLocalLog("DTJPacketStatistics: " + GetUniqueId() + ", " + Thread.CurrentThread.ManagedThreadId + ", " + GetNumberOfReceives() + ", " + GetTotalNumberOfReceives() + ", " + GetAverageTimeBetweenReceives() + ", " + GetReceiveErrorCount() + ", " + GetTotalReceiveErrorCount() + ", " + mLargestReceiveLatencySinceLastStatisticsLogEntry + ", " + mLargestProcessLatencySinceLastStatisticsLogEntry + ", " + mAccumulatedLatencyLogCounter + ", " + mNumberOfSynchronousReceivesSinceLastStatisticsLogEntry + ", " + mGuiRequest4DataSinceLastStatisticsLogEntry);
                mLastPacketStatisticsLogTick = ticks;
                mLargestReceiveLatencySinceLastStatisticsLogEntry = 0;
                mLargestProcessLatencySinceLastStatisticsLogEntry = 0;
                mGuiRequest4DataSinceLastStatisticsLogEntry       = 0;
                mNumberOfSynchronousReceivesSinceLastStatisticsLogEntry = 0;
            }
            DataPacket packetToProcess = null;
            // The lock is held only while taking one packet. ProcessPacket and the user callback
            // run outside it, so Receive can keep queuing on other threads while processing is
            // under way.
            do {
                // Start critical region
                lock (mReceivedDataQueue) {
                    if (0 < mReceivedDataQueue.Count) {
                        packetToProcess = mReceivedDataQueue[0];
                        mReceivedDataQueue.RemoveAt(0);
                    } else
                        packetToProcess = null;
                } // End critical region
                if (packetToProcess != null)
                    ProcessPacket(packetToProcess);
            } while (null != packetToProcess);
		}

        public void
        RemoveTransportationLink(DataPacketDelegate aTransport) {
			mOnSendDataCallbackDelegate -= aTransport;
		}

        public void
        RemoveTransportationLink(RawDataPacketDelegate aTransport) {
            mOnSendRawDataCallbackDelegate -= aTransport;
        }

        /// <summary>
        /// Notifies the package loss listener and marks a communication reset as in progress, unless one is already in progress and aForce is false.
        /// </summary>
		public int 
		ResetCommunication(bool aForce) {
			// Without aForce, repeated errors during one reset notify the listener only once.
			if (false == mResetInProgress || true == aForce) {
				if (mNotifyWhenPackageLoss != null)
					mNotifyWhenPackageLoss(mJobData.mName);
				mResetInProgress = true;
			}
			return 0;
		}

		public int 
        ResetStatistics() {
			mFirstSendTick                    = 0;
			mJobData.mSendCounter             = 0;
			mNumberOfSendErrors               = 0;
			mFirstReceiveTick                 = 0;
			mJobData.mReceiveCounter          = 0;
			mNumberOfReceiveErrors            = 0;
            mTicksBetweenSendAndReceive       = long.MaxValue;
			return 0;
		}

		public int 
		SetSendData(ContentsData aContentsData) { 
			mSendData = aContentsData;
			return 0;
		}

        /// <summary>
        /// Fetches the contents to send like Send() does, but without transmitting anything.
        /// </summary>
        /// <returns></returns>
        public long
        ClearData() {
            // This local is always false, so this method never takes the resend-all branch. The
            // fetch delegate is still called so the client can consume pending changes; the
            // fetched contents are discarded.
            bool aForceResendAll = false;
            long timeToSend = GetTimeToNextSendAll();
            if (mJobData.mSendOnChange == false && aForceResendAll == false && 0 < timeToSend)
                return timeToSend;
            if (0 == timeToSend)
                mLastSendTick = StopwatchMilliseconds();
            
            ContentsData contentsData = null;
            if (null == mOnSendDataFetchDelegate) {
                contentsData = mSendData;   // This means that the transmit job always has the same content to send to the receiver.
            } else {
                contentsData                  = new ContentsData();
                contentsData.mLayoutKind      = LayoutKind.KV;
                contentsData.mFormatterType   = mContentFormatterType;
                contentsData.mOrderIsCritical = true;
                if (aForceResendAll) {
                    contentsData.mLayoutKind   = LayoutKind.SEQUENTIAL;
                    mJobData.mSendCounter = 0; // We will start sending all parameters from number zero again.
                }
                mOnSendDataFetchDelegate(ref contentsData);   // This function is implemented on client side.
            }

            return GetTimeToNextSendAll();
        }

        /// <summary>
        /// When the time to send data is ready, this method is called to fetch data from the user and to send this data.
        /// </summary>
        /// <param name="aForceResendAll">
        /// If aForceResendAll == false, the client may self decide what to send next.
        /// If aForceResendAll == true, or a resend was requested, the client resends everything.
        /// </param>
        /// <returns></returns>
        public long
        Send(bool aForceResendAll) {
            // A pending resend request is consumed here, so it forces exactly one full resend.
            if (mPerformResend) {
                mPerformResend = false;
                aForceResendAll = true;
            }
            long timeToSend = GetTimeToNextSendAll();
            if (mJobData.mSendOnChange == false && aForceResendAll == false && 0 < timeToSend)
                return timeToSend;
            // The timer restarts only when the interval has fully elapsed. A send-on-change send
            // made before then does not move the next periodic send.
            if (0 == timeToSend)
                mLastSendTick = StopwatchMilliseconds();

            ContentsData contentsData = null;
            if (null == mOnSendDataFetchDelegate) {
                contentsData = mSendData;   // This means that the transmit job always has the same content to send to the receiver.
            } else {
                contentsData                  = new ContentsData();
                contentsData.mLayoutKind      = LayoutKind.KV;
                contentsData.mFormatterType   = mContentFormatterType;
                contentsData.mOrderIsCritical = true;
                if (aForceResendAll) {  // This means transmit job was reset and needs to be resent
                    contentsData.mLayoutKind   = LayoutKind.SEQUENTIAL;
                    // The sequence restarts at zero so the receiver, which drops nonzero counters
                    // during a reset, can resynchronize on this packet.
                    mJobData.mSendCounter = 0; // We will start sending all parameters from number zero again.
                    ClientWarningManager.get().addDataToLocalLog("Transmit job was reset. Full resend initiated and counter reset for job " + mJobData.mName + ".");
                }
                mOnSendDataFetchDelegate(ref contentsData);   // This function is implemented on client side.
            }

            // Nothing is sent when the fetch delegate leaves mData null. This lets the client skip
            // a cycle without it counting as a send error.
            if (null != contentsData && null != contentsData.mData)
                SendRaw(contentsData);
            return GetTimeToNextSendAll();
        }

        /// <summary>
        /// The SendRaw function is called when the content is retrieved (automatically via Send() or manually by the user using SendRaw(ContentsData)). It should not be necessary to call this function anywhere because SendRaw is automatically called in Send(...).
        /// </summary>
        /// <returns></returns>
        public long
        SendRaw(ContentsData aContentsData) {
			// A null argument falls back to the fixed contents set through SetSendData.
			if (null == aContentsData)
				aContentsData = mSendData;
			if (null == aContentsData)
				return SendError();
			if (null == mOnSendDataCallbackDelegate)
				return SendError();
			long ticks = StopwatchMilliseconds();
			long sentAtLeastOnce = 0;
			lock (mJobData) {
				DataPacket packet = new DataPacket();
				packet.mSenderId = HostNameInfo.GetLocalNameGiven();
				packet.mContentsData = aContentsData;
				// The packet gets a copy of the job data so that the counter and send time stamped
				// below belong to this packet, and later changes to mJobData do not alter packets
				// already handed to the transport.
				packet.mJobData = new JobData(mJobData);
                // The shared static counter is incremented atomically, as jobs sending at once
                // from different threads hold only their own JobData's lock. This value is the
                // ordering key used by PacketComparer on the receiving side.
                packet.mJobData.mJobsTotalCounter = Interlocked.Increment(ref mAccumulatedSendCounter);
                packet.mJobData.mTimeOfLastSend = ticks;
                if (packet.mContentsData.mFormatterType == FormatterType.SPEEX) {
                    long timeSinceLastSpeexSend = ticks - lastSpeexSendTime;
                    if (logTxSendRawSpeexFrames)
                        ClientWarningManager.get().reportTrace("TX40 SendRaw " + timeSinceLastSpeexSend + " sn " + packet.mContentsData.mSequenceEndNumber + " " + packet.mContentsData.mSequenceNumber);
                    lastSpeexSendTime = ticks;
                }
				sentAtLeastOnce = mOnSendDataCallbackDelegate(packet);
				// A transport result of zero or less means no link accepted the packet. With several
				// combined delegates, only the last one's return value is seen here.
				if (0 >= sentAtLeastOnce)
					return SendError();
				// Counters are only advanced after at least one transport reports success, so a failed
				// send does not consume a sequence number and the receiver still expects the same
				// counter. They advance under the lock that copied them, so that a send from another
				// thread copies the next one.
				mJobData.mSendCounter++;
				mJobData.mSendTotalCounter++;
                mJobData.mTimeOfLastSend = ticks;
				if (0 == mFirstSendTick) 
					mFirstSendTick = ticks; // This is to be able to calculate correct transmit frequency
			}
            return sentAtLeastOnce;
		}

        public long
        SendRaw(byte[] aContentsData) {
            // Raw byte sends bypass the packet counters, so the receiver's ordering and loss
            // checks do not apply to them.
            if (null == aContentsData || null == mOnSendRawDataCallbackDelegate)
                return SendError();
            long ticks = StopwatchMilliseconds();
            long sentAtLeastOnce = mOnSendRawDataCallbackDelegate(aContentsData);
            if (0 >= sentAtLeastOnce)
                return SendError();
            if (0 == mFirstSendTick)
                mFirstSendTick = ticks; // This is to be able to calculate correct transmit frequency
            return sentAtLeastOnce;
        }

        private int
        IncReceiveStatistics(long aIncrease) {
			mJobData.mReceiveTotalCounter += aIncrease;
			mJobData.mReceiveCounter += aIncrease;
			mLastReceiveTick = StopwatchMilliseconds();
			if (0 == mFirstReceiveTick)
				mFirstReceiveTick = mLastReceiveTick; // This is to be able to calculate correct transmit frequency
			return 0;
		}

		private void 
		ProcessPacket(DataPacket aPacket) {
			// During a reset, every packet with a send counter above zero is dropped. The first
			// packet with counter zero, or without job data, ends the reset and is processed as
			// the start of a new sequence.
			if (true == mResetInProgress) {
				if (null != aPacket.mJobData && 0 < aPacket.mJobData.mSendCounter) {
					// Still waiting for the start of a new sequence
					return;
				}
				mResetInProgress = false;
				ClientWarningManager.get().addDataToLocalLog("Communication reset for job " + mJobData.mName + ".");
			} else {
				if (null != aPacket.mContentsData && true == aPacket.mContentsData.mOrderIsCritical && null != aPacket.mJobData && 0 < aPacket.mJobData.mSendCounter) {
					// -1 means no sequence has been seen since construction, a new transport link,
					// or 20 receive errors. An ordered packet that is not the start of a sequence
					// then triggers a reset instead of being accepted.
					if (-1 == mExpectedReceivedCounter) {
						// We have not yet initiated data transmission correctly, one of the first being an receive 
						// on client side, but the server wants to reset maybe because we just connected
						ResetCommunication(false);
						return;
					}
					// A counter below the expected one is treated as a duplicate and dropped
					// without counting as an error. Duplicate logging uses a static counter shared
					// by all jobs and stops for good once mMaxDuplicateLogEntries is reached.
					if (null != aPacket.mJobData && aPacket.mJobData.mSendCounter < mExpectedReceivedCounter) {
                        // This case seems to happen not so uncommon. Typically on rescheduling or rebalancing. We log the first packets and then cease to avoid a large but explainable log in those cases.
                        if (mAccumulatedDuplicateLogCounter < mMaxDuplicateLogEntries) { 
						    ClientWarningManager.get().addDataToLocalLog("Duplicate packet received for job " + mJobData.mName + ", packet counter: " + aPacket.mJobData.mSendCounter + ".");
                            mAccumulatedDuplicateLogCounter++;
                        }
						return;
					}
					// A counter above the expected one means a gap. ReceiveError starts a reset,
					// so later packets are dropped until the sender starts again from zero.
					if (null != aPacket.mJobData && aPacket.mJobData.mSendCounter > mExpectedReceivedCounter) {
						// We must do a full resend to get all the packages in the correct order again
						ClientWarningManager.get().addDataToLocalLog("Network packet lost for job " + mJobData.mName + "! Expected " + mExpectedReceivedCounter + ", received " + aPacket.mJobData.mSendCounter + ", time since last receive: " + GetTimeSinceLastReceive() + ", average receive interval: " + GetAverageTimeBetweenReceives() + ".");
						ReceiveError();
						return;
					}
				}
			}
            if (null != aPacket.mJobData) {
			    // Packets are only checked for gaps when mOrderIsCritical is set and the counter
			    // is above zero. Any packet that gets this far, including an unordered one, still
			    // sets the next expected counter to its own counter plus one.
			    mExpectedReceivedCounter = aPacket.mJobData.mSendCounter + 1;
            }

            IncReceiveStatistics(1);

            if (mAccumulatedLatencyLogCounter <= mMaxLatencyLogEntries && aPacket.mJobData != null && aPacket.mJobData.mTimeOfLastSend > 0 && mJobData.mReceiveCounter > 5) {
                long relativeTicksSinceLastSend = StopwatchMilliseconds() - aPacket.mJobData.mTimeOfLastSend;
                long currentExtraLatency = relativeTicksSinceLastSend - mTicksBetweenSendAndReceive;
                if (currentExtraLatency > mLargestProcessLatencySinceLastStatisticsLogEntry)
                    mLargestProcessLatencySinceLastStatisticsLogEntry = currentExtraLatency;
                if (currentExtraLatency > mThresholdBeforeLoggingLatencyProcessTime) {
                    if (mAccumulatedLatencyLogCounter < mMaxLatencyLogEntries) {
                        ClientWarningManager.get().addDataToLocalLog("DTJPacketLatency@ProcessTime: " + GetUniqueId() + ", " + Thread.CurrentThread.ManagedThreadId + ", " + aPacket.mJobData.mSendCounter + ", " + GetNumberOfReceives() + ", " + currentExtraLatency + ", " + GetTimeSinceLastReceive() + ", " + (aPacket.mContentsData != null && aPacket.mContentsData.mData != null ? aPacket.mContentsData.mData.Length : 0) + ", " + mResetInProgress);
                    } else if (mAccumulatedLatencyLogCounter == mMaxLatencyLogEntries) {
                        ClientWarningManager.get().addDataToLocalLog("Maximum number of latency log reports as specified in app.config file reached (" + mMaxLatencyLogEntries + "). Latency logging will now cease.");
                    }
                    mAccumulatedLatencyLogCounter++;
                }
            }

			ParameterLogger.Get().OnParameterListChanged(mJobData);

			if (null != mOnProcessReceivedDataDelegate) {
                try {
			        mOnProcessReceivedDataDelegate(aPacket);
                } catch (System.AccessViolationException e) {
                    ClientWarningManager.get().reportException(e, "Access violation in ProcessPacket!");
                }
            }
		}

		private void 
		ReceiveError() {
		    try {
				ClientWarningManager.get().addDataToLocalLog("Number of receive errors " + mNumberOfReceiveErrors + " total number of receive errors " + mTotalNumberOfReceiveErrors);
				mNumberOfReceiveErrors++;
				mTotalNumberOfReceiveErrors++;

				this.ResetCommunication(false);

				// After 20 errors in a row without a statistics reset, the job gives up waiting
				// for a zero-counter packet. It clears the reset flag and goes back to the
				// unsynchronized state (-1), so the next ordered packet starts a fresh reset.
				if (mNumberOfReceiveErrors >= 20) {
					mResetInProgress         = false;
					mNumberOfReceiveErrors   = 0;
					mExpectedReceivedCounter = -1;
				}
			} catch (System.Exception e) {
				ClientWarningManager.get().reportException(e, "Exception in ReceiveError()");
			}
		}

        private int
        SendError () {
            mNumberOfSendErrors++;
			mTotalNumberOfSendErrors++;
			return -10;
		}

        private class PacketComparer : IComparer<DataPacket> {
            public int Compare(DataPacket x, DataPacket y) {
                // Null is ordered before any packet, and a packet without mJobData before any
                // packet that carries it.
                if (x == null) {
                    if (y == null) {
                        return 0;
                    } else {
                        return -1;
                    }
                } else {
                    // If x is not null...
                    if (y == null)
                        // ...and y is null, x is greater.
                        return 1;
                    else if (x.mJobData == null || y.mJobData == null)
                        return (x.mJobData != null).CompareTo(y.mJobData != null);
                    else
                        return x.mJobData.mJobsTotalCounter.CompareTo(y.mJobData.mJobsTotalCounter);
                }
            }
        }

		private static long 
		StopwatchMilliseconds() {
			// Converts raw Stopwatch ticks to milliseconds by dividing by ticks-per-millisecond.
			// Example: at a frequency of 10,000,000 ticks per second the divisor is 10,000, so
			// 25,000,000 ticks give 2500 ms. All tick fields in this class hold these millisecond
			// values, not raw Stopwatch ticks.
			return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
		}

        public ITransportation ActualTransportationLink {
            get;
            set;
        }

        public static bool logTxSendRawSpeexFrames = false;
        /// <summary>
        /// Starts at construction time, so the first SPEEX interval traced is measured from job
        /// creation.
        /// </summary>
        private long lastSpeexSendTime = StopwatchMilliseconds();
        private PacketComparer mPacketComparer = new PacketComparer();
    }
}
