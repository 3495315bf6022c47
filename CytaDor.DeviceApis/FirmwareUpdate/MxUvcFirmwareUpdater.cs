/*
 * Updates a device's firmware from a package file through the MxUvcFwUpdateApi library. The
 * constructor checks preconditions in order: the file exists, the build vector loads into a
 * per-instance temp folder, the device's update-mode product id is supported, and the versions are
 * compared; the first failure is stored in PreconditionStatus instead of being thrown. StartUpdate
 * runs the library update on a background task, and the library's status callbacks are queued on a
 * ProgressWorkQueue and handled one at a time under disposeLock, which turns them into state
 * changes and ProgressChanged events. A one-shot timer armed on entering UpdateInProgress turns a
 * stalled update into an error. After Dispose, queued callbacks and timer ticks do nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.UsbDeviceInformation;
using MxUvcFwuWrapper;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
   /// <summary>
   /// Only Idle, UpdateInProgress, UpdateComplete and Error are used by MxUvcFirmwareUpdater.
   /// </summary>
   internal enum FwUpdateStates
   {
      Idle,
      UpdateInProgress,
      UpdateComplete,
      Error,
      // The Qualcomm updater's states.
      WaitingForHidDeviceToDetachBeforeEject,
      WaitingForHidDeviceToAttachBeforeEject,
      WaitingForMassStorageDevice,
      WaitingForHidDeviceToDetachAfterEject,
      WaitingForHidDeviceToAttachAfterEject,
      WaitingForHidDeviceToDetachAfterMyriadXUpdate,
      WaitingForHidDeviceToAttachAfterMyriadXUpdate,
      /// <summary>
      /// None shares the value 0 with Idle, so a default-initialized state is both.
      /// </summary>
      None = Idle
   };

   public class MxUvcFirmwareUpdater : IFirmwareUpdater, IDisposable
   {
      /// <summary>
      /// Watchdog for UpdateInProgress (120000 ms = 2 minutes); GetMaxUpdateTimeout adds 3 minutes
      /// to it, giving 5 minutes.
      /// </summary>
      private const int UPDATE_IN_PROGRESS_TIMEOUT = 120000; // in ms      
      private readonly IProgressWorkQueue progressQueue;
      private IDevice device;
      private string firmwareFile;
      private string unzipTempFolder;
      /// <summary>
      /// Serializes Dispose, queued progress handling and timer ticks, so none of them runs while
      /// another holds the instance.
      /// </summary>
      private object disposeLock;
      private MxUvcFwUpdateApi mxUvcFwUpdateApi;
      /// <summary>
      /// Starts as Idle; ChangeState never sets Idle again, so once an update has started or
      /// failed, StartUpdate returns false.
      /// </summary>
      private FwUpdateStates state;
      /// <summary>
      /// Created with no due time, so it stays disarmed until ChangeState arms it.
      /// </summary>
      private Timer stateChangeDetectionTimer;
      private bool disposed;
      private PreconditionStatusCode preconditionStatus;

      public event FirmwareUpdateProgressHandler ProgressChanged;

      public Version FirmwareFileVersion { get; private set; }

      FirmwareVersion IFirmwareUpdater.FirmwareFileVersion => FirmwareVersion.From(FirmwareFileVersion);

      public Version DeviceFirmwareVersion { get; private set; }

      public int LanguageCode { get; set; }

      public int LanguagePackRegion { get; set; }

      public int TunePackRegion { get; set; }

      public FirmwareBuildVector BuildVectorInfo { get; private set; }

      public bool IsFirmwareUpToDate =>
         (DeviceFirmwareVersion.CompareTo(FirmwareFileVersion) == 0) &&
         SkipSubtargetUpdateIfUpToDate; // if this condition is met an update is not started at all

      public bool SkipSubtargetUpdateIfUpToDate { get; set; }

      public bool CreateLogFile { get; set; }

      public bool IsCustomDriverRequired => false; // Not applicable for MxUvc Fwu

      public bool IsAdminRightsRequiredForDriverInstallation => false; // Not applicable for MxUvc Fwu

      public bool AllowNoDockedHeadset { get; set; }

      public bool HeadsetMustBeUndockedBeforeRecovery => false; // Not applicable for MxUvc Fwu

      public int LibraryErrorCode { get; private set; }

      public PreconditionStatusCode PreconditionStatus
      {
         get
         {
            // The downgrade to Ok is written back, so setting SkipSubtargetUpdateIfUpToDate later
            // does not bring SameVersion back.
            if (preconditionStatus == PreconditionStatusCode.SameVersion && !SkipSubtargetUpdateIfUpToDate)
            {
               preconditionStatus = PreconditionStatusCode.Ok;
            }

            return preconditionStatus;
         }
      }

      /// <summary>
      /// The timer exists before Initialize runs. Precondition problems end up in
      /// PreconditionStatus rather than as exceptions.
      /// </summary>
      internal MxUvcFirmwareUpdater(IDevice device, string firmwareFile)
      {
         this.device = device ?? throw new ArgumentNullException(nameof(device));
         this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
         stateChangeDetectionTimer = new Timer(StateChangeDetectionTimerTick);

         progressQueue = new ProgressWorkQueue("FwuProgressQueue");
         Initialize();
      }

      /// <summary>
      /// Each failed check sets preconditionStatus and returns, leaving later values such as
      /// BuildVectorInfo, FirmwareFileVersion and DeviceFirmwareVersion unset.
      /// </summary>
      private void Initialize()
      {
         disposeLock = new object();
         if (!File.Exists(firmwareFile))
         {
            preconditionStatus = PreconditionStatusCode.FileNotFound;
            return;
         }

         // Load unpacks the package into this instance's own folder, and Dispose deletes the
         // folder again.
         unzipTempFolder = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles-" + Guid.NewGuid().ToString("N"));

         try
         {
            BuildVectorInfo = BuildVectorReader.Load(firmwareFile, unzipTempFolder);
         }
         catch (Exception e)
         {
            Trace.WriteLine("BuildVectorReader.Load exception: " + e.Message);
            preconditionStatus = PreconditionStatusCode.CorruptBuildVectorInFileMaybeNoInternet;
            return;
         }

         try
         {
            // Any exception while reading the id, including one from Value, maps to
            // FailedToGetFirmwareUpdateModeProductId.
            var productId = device.FirmwareUpdateModeProductId.Value;

            if (!BuildVectorInfo.IsUsbPidSupported(productId))
            {
               preconditionStatus = PreconditionStatusCode.FirmwareSetNotCompatibleWithDevice;
               return;
            }
         }
         catch (Exception)
         {
            preconditionStatus = PreconditionStatusCode.FailedToGetFirmwareUpdateModeProductId;
            return;
         }

         FirmwareFileVersion = BuildVectorInfo.MainVersion;

         DeviceFirmwareVersion = device.FirmwareVersion.Version;
         // Only equality is tested: device 1.2.3 with file 1.2.3 gives SameVersion, while file
         // 1.2.4 or 1.2.2 both give Ok.
         preconditionStatus = DeviceFirmwareVersion.CompareTo(FirmwareFileVersion) == 0
            ? PreconditionStatusCode.SameVersion
            : PreconditionStatusCode.Ok;
      }

      /// <summary>
      /// Returns true once the background update is launched. The result of the flash arrives only
      /// through MxUvcFwUpdateApiOnProgress.
      /// </summary>
      public bool StartUpdate()
      {
         try
         {
            if (state != FwUpdateStates.Idle)
            {
               return false;
            }

            if (IsFirmwareUpToDate && SkipSubtargetUpdateIfUpToDate)
            {
               return false;
            }

            // Only the first firmware file listed in the build vector is flashed.
            var firmwareFileInfo = BuildVectorInfo.FirmwareFiles.FirstOrDefault();

            if (firmwareFileInfo == null)
            {
               ChangeState(FwUpdateStates.Error);
               return false;
            }

            Trace.WriteLine("Start firmware update for image file " + firmwareFileInfo.Filename);

            // The handler is set before the task starts, so statuses the library reports from the
            // start reach the queue.
            mxUvcFwUpdateApi = new MxUvcFwUpdateApi();
            mxUvcFwUpdateApi.SetProgressHandler(MxUvcFwUpdateApiOnProgress);
            progressQueue.Start();
            // Arms the watchdog. If no completion or failure status moves the state on within
            // 120000 ms, the timer tick reports a timeout.
            ChangeState(FwUpdateStates.UpdateInProgress, UPDATE_IN_PROGRESS_TIMEOUT);
            // The task is not awaited. Exceptions thrown inside it stay in the task and do not
            // reach the catch below.
            Task.Factory.StartNew(() =>
            {
               if (!mxUvcFwUpdateApi.UpdateFirmware(device.NormalModeProductId,
                     device.GetSerialNumber((int)device.PrimaryGnpAddress), firmwareFileInfo.Filename))
               {
                  // A false return is handled as the library's undefined error, after any status
                  // the library reported first.
                  MxUvcFwUpdateApiOnProgress(MxUvcFwuWrapper.Status.UndefinedError, 0);
               }
            });
            return true;
         }
         catch (Exception e)
         {
            // Leaving the state at Error makes every later StartUpdate call return false.
            ChangeState(FwUpdateStates.Error);
            Trace.WriteLine("Start firmware update failed " + e.Message);
            return false;
         }
      }

      public void Dispose()
      {
         Dispose(true);
      }

      /// <summary>
      /// The flash watchdog, then the reboot and the device's return to normal mode.
      /// </summary>
      public TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMilliseconds(UPDATE_IN_PROGRESS_TIMEOUT) + TimeSpan.FromMinutes(3);

      /// <summary>
      /// Runs under disposeLock, so it waits for any running progress work or timer tick. The
      /// disposed flag makes repeated calls do nothing. Cleanup failures are traced, and the
      /// instance is still marked disposed.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         lock (disposeLock)
         {
            if (disposed)
            {
               return;
            }

            if (disposing)
            {
               try
               {
                  Trace.WriteLine("Dispose() called");
                  if (unzipTempFolder != null)
                  {
                     if (Directory.Exists(unzipTempFolder))
                     {
                        try
                        {
                           FileUtilities.DeleteFolder(unzipTempFolder);
                        }
                        catch
                        {
                           Trace.WriteLine("Dispose() could not delete temporary zip folder");
                        }
                     }

                     unzipTempFolder = null;
                  }

                  device = null;
                  firmwareFile = null;

                  stateChangeDetectionTimer.Dispose();

                  if (mxUvcFwUpdateApi != null)
                  {
                     mxUvcFwUpdateApi.SetProgressHandler(null);
                     mxUvcFwUpdateApi.Dispose();
                     mxUvcFwUpdateApi = null;
                  }
               }
               catch (Exception e)
               {
                  Trace.WriteLine("Dispose() exception " + e.Message);
               }
            }

            disposed = true;
         }
      }

      /// <summary>
      /// May be called from any thread. The handling is queued and runs on the queue's single
      /// worker in arrival order, and it is skipped once the instance is disposed.
      /// </summary>
      private void MxUvcFwUpdateApiOnProgress(MxUvcFwuWrapper.Status status, int percent)
      {
         progressQueue.AddWork(() =>
         {
            lock (disposeLock)
            {
               if (disposed)
               {
                  return;
               }

               Trace.WriteLine($"MxUvcFwUpdateApiOnProgress received {status}, {percent}% done");
               try
               {
                  switch (status)
                  {
                     // below are status updates while the update is running
                     case MxUvcFwuWrapper.Status.ConnectingToService:
                     case MxUvcFwuWrapper.Status.StartingUpdateProcess:
                     case MxUvcFwuWrapper.Status.StartedUpdate:
                     case MxUvcFwuWrapper.Status.FlashingImage:
                        // Passes the library's percent through unchanged and reports that
                        // execution cannot continue yet.
                        ProgressChanged?.Invoke(percent,
                           FirmwareUpdateProgressStatus.UpdateInProgressUpdatingFirmware,
                           false /*canContinueExecution*/, status.ToString());
                        break;

                     // below are the cases when update duration itself completes (success or failures)
                     case MxUvcFwuWrapper.Status.ImageFlashCompleted:
                        // Moving to UpdateComplete disarms the watchdog before the reboot is sent.
                        ChangeState(FwUpdateStates.UpdateComplete);

                        //call progress callback with new status so UI can update
                        if (!RebootDevice())
                        {
                           // A failed reboot ends the update with an error.
                           ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.ErrorUpdateFailedStatusDescription, true,
                              status.ToString());
                           break;
                        }

                        ProgressChanged?.Invoke(percent, FirmwareUpdateProgressStatus.UpdateCompletedReconnecting,
                           true /*canContinueExecution*/, status.ToString());
                        break;
                     // These failures end the update and disarm the watchdog; one already ended
                     // by an error is not reported again.
                     case MxUvcFwuWrapper.Status.VersionMismatch:
                     case MxUvcFwuWrapper.Status.ImageFileCorrupt:
                     case MxUvcFwuWrapper.Status.UndefinedError:
                        // This also covers the watchdog case: after a timeout has set Error, a
                        // late failure status from the library is dropped.
                        if (state == FwUpdateStates.Error)
                        {
                           break;
                        }

                        ChangeState(FwUpdateStates.Error);
                        //call progress callback with new status so UI can update
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.ErrorUpdateFailedStatusDescription, true,
                           status.ToString());
                        break;
                  }
               }
               catch (Exception e)
               {
                  Trace.WriteLine("MxUvcFwUpdateApiOnProgress exception " + e.Message);
               }
            }
         });
      }

      /// <summary>
      /// Runs on a timer thread under disposeLock. The timer is disarmed first, so a tick fires at
      /// most once per arming. Only UpdateInProgress counts as a timeout, and any other state just
      /// returns. An exception here still ends in Error and a reported failure.
      /// </summary>
      private void StateChangeDetectionTimerTick(object timerState)
      {
         lock (disposeLock)
         {
            if (disposed)
            {
               return;
            }

            try
            {
               Trace.WriteLine($"StateChangeDetectionTimerTick called in FwUpdateState = {state}");
               stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);

               switch (state)
               {
                  case FwUpdateStates.UpdateInProgress:
                     ChangeState(FwUpdateStates.Error);
                     ReportErrorProgressDuringUpdate("Firmware update did not complete in time");
                     break;
               }
            }
            catch (Exception e)
            {
               ChangeState(FwUpdateStates.Error);
               ReportErrorProgressDuringUpdate("Error during firmware update", e.Message);
            }
         }
      }

      /// <summary>
      /// A request for the current state returns without touching the timer. Otherwise the timer is
      /// re-armed: 0 (the default) disarms it, so entering UpdateInProgress with 120000 arms it and
      /// moving to Error or UpdateComplete disarms it.
      /// </summary>
      private void ChangeState(FwUpdateStates newState, int nextStateChangeTimeOut = 0)
      {
         if (newState == state)
         {
            return; // nop
         }

         Trace.WriteLine($"Changing state from {state} to {newState}");
         state = newState;
         stateChangeDetectionTimer.Change(nextStateChangeTimeOut > 0 ? nextStateChangeTimeOut : Timeout.Infinite,
            Timeout.Infinite);
      }

      private void ReportErrorProgressDuringUpdate(string errorMessage, string exceptionMessage = null)
      {
         // With "X" and "boom", the trace reads "X in FwUpdateState = Error. boom.", while
         // subscribers receive only "X".
         var exceptionPart = string.IsNullOrEmpty(exceptionMessage) ? string.Empty : " " + exceptionMessage + ".";
         Trace.WriteLine($"{errorMessage} in FwUpdateState = {state}.{exceptionPart}");
         ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.ErrorUpdateFailedStatusDescription, true, errorMessage);
      }

      private bool RebootDevice()
      {
         try
         {
            // Writes the Reset property at the primary GNP address with a one-byte Reboot payload.
            // True means only that the send did not throw.
            device.SendGnpWritePacket((int)device.PrimaryGnpAddress, (int) GnpProp.Reset, new byte[] {(int) ResetType.Reboot});
            return true;
         }
         catch (Exception e)
         {
            Trace.WriteLine("Could not reboot device " + e.Message);
         }

         return false;
      }
   }
}
