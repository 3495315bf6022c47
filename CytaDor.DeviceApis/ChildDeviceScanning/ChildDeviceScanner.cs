/*
 * Tracks which child devices are paired with supported USB HID dongles and raises connect and
 * disconnect events for them. Start starts a long-running worker, opens every dongle already
 * attached and subscribes to USB add and remove events. Each accepted dongle is opened on a task,
 * stored in attachedDongles with its protocol handler, and asked for its connected headset. HID
 * button inputs and protocol event packets become Connect or Disconnect items on a blocking queue
 * that the worker drains, dropping a Connect followed within a second by a Disconnect for the same
 * dongle. Every access to attachedDongles is inside a lock on that list, and the events are raised
 * after that lock is released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.UsbHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbHidDevices;

namespace CytaDor.DeviceApis.ChildDeviceScanning
{
    /// <inheritdoc cref="IChildDeviceScanner" />
    public class ChildDeviceScanner : IChildDeviceScanner
    {
        /// <summary>
        /// Milliseconds: the window the worker waits after a Connect for a cancelling Disconnect,
        /// and also the extra pause after each failed headset-name read.
        /// </summary>
        private const int NOTIFY_HYSTERESIS_LEVEL = 1000;

        /// <summary>
        /// Devices with any other vendor ID are ignored before the product ID list is checked.
        /// </summary>
        private const int FENLARIO_VENDOR_ID = 0x0B0E;

        private const byte GNP_CMD_TELE = 0x0D;

        /// <summary>
        /// Sent as the ident data byte to read the headset name, matched at Data[2] of tele events,
        /// and also passed as the address for the type and serial number queries.
        /// </summary>
        private const byte GNP_IDENT_CON_HEADSET_NAME = 0x04;
        /// <summary>
        /// Used both as the destination address of outgoing packets and as the value expected at
        /// Data[1] of incoming tele event packets.
        /// </summary>
        private const byte GNP_IDENT_TYPE_HEADSET = 0x01;

        //Dongle commands
        private const byte GNP_DEVICE_ATTACH_EVENT = 0x01;
        /// <summary>
        /// Together with the attach value, compared against Data[0] of a tele event to choose
        /// between a Connect and a Disconnect item.
        /// </summary>
        private const byte GNP_DEVICE_DETACH_EVENT = 0x02;

        private readonly List<int> acceptedParentDeviceUsbProductIds;
        /// <summary>
        /// One entry per opened dongle, guarded by locking the list itself; callers look entries up
        /// by HID device, protocol handler or device instance ID.
        /// </summary>
        private readonly List<DongleInfo> attachedDongles;
        /// <summary>
        /// Cancelled only in Dispose; it ends the worker's blocking Take, and later queue Adds
        /// throw OperationCanceledException, which every handler that enqueues swallows.
        /// </summary>
        private readonly CancellationTokenSource cts;
        /// <summary>
        /// Filled by the dongle-creation, HID button and protocol packet paths and drained in order
        /// by ExecuteOutOfRangeActions, so child queries and removals run on the worker thread
        /// rather than on device callback threads.
        /// </summary>
        private readonly BlockingCollection<OutOfRangeItem> outOfRangeActionCollection;
        private readonly ILogger logger;
        /// <summary>
        /// Serializes the HID button and protocol packet handlers, so their queue items are added
        /// in the order the handlers run.
        /// </summary>
        private readonly object eventLockObject;

        private IUsbDeviceScanner usbDeviceScanner;

        /// <summary>
        /// Raised when a child device becomes available. This includes when the dongle is attached to the computer, and the child receiver is ON,
        /// and when the user presses the ON/Off button on the child device, and it is within 5 meters of the dongle.
        /// </summary>
        public event ChildDeviceEventHandler ChildDeviceConnected;

        /// <summary>
        /// Raised when a child device becomes unavailable. This includes when the child receiver is turned OFF, the user presses the ON/Off button on the child device
        /// and the child receiver is within 5 meters of the dongle, or the child receiver is turned off while in range of the dongle.
        /// </summary>
        public event ChildDeviceEventHandler ChildDeviceDisconnected;

        /// <inheritdoc/>
        public ReadOnlyCollection<ChildDeviceInfo> ConnectedChildDevices
        {
            get
            {
                // Builds a fresh snapshot under the list lock; each call creates new
                // ChildDeviceInfo objects, and later connects or disconnects do not change a
                // collection already returned.
                var connectedChildDevices = new List<ChildDeviceInfo>();

                lock (attachedDongles)
                {
                    foreach (var dongleInfo in attachedDongles)
                    {
                        // Dongles without a current child are skipped, so the count can be smaller
                        // than the number of attached dongles.
                        if (dongleInfo.ChildInfo != null)
                        {
                            connectedChildDevices.Add(new ChildDeviceInfo(dongleInfo.ChildInfo.Name,
                                dongleInfo.ChildInfo.SupportsGnProtocol, dongleInfo.ChildInfo.MajorType,
                                dongleInfo.ChildInfo.SubType,
                                dongleInfo.ChildInfo.SerialNumber, dongleInfo.DeviceInfo));
                        }
                    }
                }

                return new ReadOnlyCollection<ChildDeviceInfo>(connectedChildDevices);
            }
        }

        /// <summary>
        /// For internal use.
        /// </summary>
        /// <param name="acceptedParentDeviceUsbProductIds"></param>
        /// <param name="usbDeviceScanner"></param>
        /// <param name="logger"></param>
        public ChildDeviceScanner(int[] acceptedParentDeviceUsbProductIds, IUsbDeviceScanner usbDeviceScanner, ILogger logger)
        {
            this.logger = logger;
            this.usbDeviceScanner = usbDeviceScanner;
            // Copied into a list, so later changes to the caller's array do not change which
            // product IDs are accepted.
            this.acceptedParentDeviceUsbProductIds = new List<int>(acceptedParentDeviceUsbProductIds);
            eventLockObject = new object();
            attachedDongles = new List<DongleInfo>();
            cts = new CancellationTokenSource();
            // Unbounded queue; nothing is taken from it until Start launches the worker.
            outOfRangeActionCollection = new BlockingCollection<OutOfRangeItem>();
        }

        /// <inheritdoc/>
        public void Start()
        {
            logger.Write("ChildDeviceScanner.Start. Starting child scanner");

            // The worker runs on its own long-running task until Dispose cancels cts; an exception
            // escaping it is only logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ExecuteOutOfRangeActions(cts.Token);
                }
                catch (Exception ex)
                {
                    logger.Write(string.Format("ChildDeviceScanner.Start. Got an exception: {0}", ex.Message));
                }
            }, TaskCreationOptions.LongRunning);

            // Dongles already attached are processed before subscribing to the add and remove
            // events.
            foreach (var deviceinfo in usbDeviceScanner.AttachedFenlarioHidDevices)
            {
                AddDongleDeviceIfSupported(deviceinfo);
            }

            usbDeviceScanner.FenlarioUsbHidDeviceAdded += OnFenlarioHidDeviceAdded;
            usbDeviceScanner.FenlarioUsbHidDeviceRemoved += OnFenlarioHidDeviceRemoved;

            logger.Write("ChildDeviceScanner.Start. Child scanner started");
        }

        /// <summary>
        /// Applies three filters in order: vendor ID, accepted product ID (only this rejection is
        /// logged) and GN Protocol support. A device passing all three is opened on a separate
        /// task, so the caller returns without waiting for the device round trips done in
        /// CreateDongleDevice.
        /// </summary>
        private void AddDongleDeviceIfSupported(UsbHidDeviceInfo deviceinfo)
        {
            if (deviceinfo.VendorId != FENLARIO_VENDOR_ID)
            {
                return;
            }

            if (!acceptedParentDeviceUsbProductIds.Contains(deviceinfo.ProductId))
            {
                logger.Write(string.Format(
                    "ChildDeviceScanner.AddDongleDeviceIfSupported. PID '0x{0:X04}' is not a supported dongle PID", deviceinfo.ProductId));
                return;
            }

            if (!deviceinfo.IsGnProtocolSupported)
            {
                return;
            }

            logger.Write(string.Format("ChildDeviceScanner.AddDongleDeviceIfSupported. Dongle '{0}' attached",
                deviceinfo.Name));

            Task.Factory.StartNew(() =>
            {
                try
                {
                    CreateDongleDevice(deviceinfo);
                }
                catch (Exception ex)
                {
                    logger.Write(string.Format(
                        "ChildDeviceScanner.AddDongleDeviceIfSupported. Got an exception: {0}",
                        ex.Message));
                }
            });
        }

        /// <summary>
        /// Handler for the USB scanner's add event; exceptions are logged instead of being passed
        /// back to the scanner.
        /// </summary>
        private void OnFenlarioHidDeviceAdded(UsbHidDeviceInfo deviceinfo)
        {
            try
            {
                AddDongleDeviceIfSupported(deviceinfo);
            }
            catch (Exception ex)
            {
                logger.Write(string.Format("ChildDeviceScanner.OnFenlarioHidDeviceAdded exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Removes the dongle matching the removed device and, if it had a child, raises
        /// ChildDeviceDisconnected directly on this thread instead of through the queue, so no
        /// hysteresis applies to unplugging a dongle.
        /// </summary>
        private void OnFenlarioHidDeviceRemoved(UsbHidDeviceInfo deviceinfo)
        {
            try
            {
                logger.Write(string.Format("ChildDeviceScanner.OnFenlarioHidDeviceRemoved. Dongle '{0}' removed",
                    deviceinfo.Name));

                // Snapshot taken under the lock so the event can be raised after the lock is
                // released and after the dongle's handler and HID device are disposed.
                ChildDeviceInfo currentlyDetachedDevice = null;

                lock (attachedDongles)
                {
                    var dongleInfo = attachedDongles.Find(x => deviceinfo.Equals(x.DeviceInfo));
                    if (dongleInfo != null)
                    {
                        if (dongleInfo.ChildInfo != null)
                        {
                            currentlyDetachedDevice = new ChildDeviceInfo(dongleInfo.ChildInfo.Name,
                                dongleInfo.ChildInfo.SupportsGnProtocol, dongleInfo.ChildInfo.MajorType,
                                dongleInfo.ChildInfo.SubType,
                                dongleInfo.ChildInfo.SerialNumber, dongleInfo.DeviceInfo);
                        }

                        // Removing the entry first means queued Connect or Disconnect items for
                        // this dongle later find no parent and only write a log line.
                        attachedDongles.Remove(dongleInfo);
                        dongleInfo.ChildInfo = null;
                        DisposeDongleInfo(dongleInfo);
                    }
                }

                if (currentlyDetachedDevice != null)
                {
                    ChildDeviceDisconnected?.Invoke(currentlyDetachedDevice);
                }
            }
            catch (Exception ex)
            {
                logger.Write(string.Format("ChildDeviceScanner.OnFenlarioHidDeviceRemoved exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Opens the HID device, picks the top-level collection whose main usage page is 0xFF00,
        /// subscribes to its button input, opens it, wraps the device in a GN Protocol handler and
        /// stores all of it in attachedDongles. If no such collection exists, the method returns
        /// without storing anything or querying the dongle.
        /// </summary>
        private void CreateDongleDevice(UsbHidDeviceInfo deviceInfo)
        {
            IUsbHidDevice usbHidDevice = null;
            ITopLevelCollection gnProtocolTopLevelCollection;
            IGnProtocol gnpHandler = null;

            try
            {
                usbHidDevice = new UsbHidDevice(deviceInfo);

                gnProtocolTopLevelCollection =
                    usbHidDevice.TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == 0xFF00);
                if (gnProtocolTopLevelCollection == null)
                    return;

                // Button inputs from this collection are routed to OnHidButtonInputReceived, which
                // queues Connect and Disconnect items.
                gnProtocolTopLevelCollection.ButtonInputReceived += OnHidButtonInputReceived;
                gnProtocolTopLevelCollection.Open();

                gnpHandler = new GnProtocolOverUsbHid(usbHidDevice);
                gnpHandler.GnProtocolEventPacketReceived += OnGnProtocolEventPacketReceived;

                //Save it so that we can get it during dongle tele info updates
                lock (attachedDongles)
                {
                    // Stored before the attach event is sent, because
                    // OnGnProtocolEventPacketReceived and QueryChildDeviceInfo look the dongle up
                    // by its protocol handler and ignore handlers not in the list.
                    attachedDongles.Add(new DongleInfo(deviceInfo, usbHidDevice, gnpHandler));
                }
                logger.Write("ChildDeviceScanner.CreateDongleDevice: Sending GNP_DEVICE_ATTACH_EVENT to the dongle");
                // Failures are swallowed inside SendDeviceAttachEvent, so the name query below
                // runs even if sending failed.
                SendDeviceAttachEvent(gnpHandler);
                //This is executed when a device is added, but previously attached head sets does not give notification
                //Therefore we need to query it here.
                try
                {
                    logger.Write("ChildDeviceScanner.CreateDongleDevice: Reading GNP_IDENT_CON_HEADSET_NAME");
                    // If this read throws, the empty catch skips queuing, so no child is reported
                    // until a later attach event or button input queues a Connect.
                    var productString = ReadConnectedHeadsetName(gnpHandler);
                    logger.Write("ChildDeviceScanner.CreateDongleDevice: GNP_IDENT_CON_HEADSET_NAME reply: " + productString);
                    // The name read above only decides whether a Connect item is queued;
                    // QueryChildDeviceInfo reads the name again on the worker.
                    var outOfRange = new OutOfRangeItem
                    {
                        ActionType = OutOfRangeItem.ActionTypeEnum.Connect,
                        Action = () =>
                        {
                            QueryChildDeviceInfo(gnpHandler);
                        },
                        ParentDeviceInstanceId = deviceInfo.DeviceInstanceId
                    };
                    outOfRangeActionCollection.Add(outOfRange, cts.Token);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                logger.Write("ChildDeviceScanner.CreateDongleDevice: Exception: " + ex.Message);
                // Without a protocol handler the dongle was not saved, so nothing else releases
                // its HID device.
                if (gnpHandler == null)
                {
                    usbHidDevice?.Dispose();
                }
            }
        }

        /// <summary>
        /// Only the input with main usage page 0xFF00, usage page 0xFF10 and usage 0xFFFC is
        /// handled. A true value queues a Disconnect for the sending collection's parent device; a
        /// false value queues a Connect for the matching stored dongle.
        /// </summary>
        private void OnHidButtonInputReceived(object sender, HidButtonInputEventArgs e)
        {
            lock (eventLockObject)
            {
                if (e.MainUsagePage != 0xFF00 || e.UsageInfo.UsagePage != 0xFF10 || e.UsageInfo.Usage != 0xFFFC)
                {
                    return;
                }


                try
                {
                    var tlc = (ITopLevelCollection)sender;

                    logger.Write(string.Format("ChildDeviceScanner.OnHidButtonInputReceived: '{0}': TEL_OUT_OF_RANGE = {1}", tlc.ParentDevice.Name, e.Value));

                    if (e.Value)
                    {
                        var outOfRange = new OutOfRangeItem
                        {
                            ActionType = OutOfRangeItem.ActionTypeEnum.Disconnect,
                            Action = () =>
                            {
                                // The dongle is looked up by instance ID when the item runs, so a
                                // dongle removed in the meantime only produces a log line.
                                RemoveChildDeviceFromParent(tlc.ParentDevice.DeviceInstanceId);
                            },
                            ParentDeviceInstanceId = tlc.ParentDevice.DeviceInstanceId
                        };
                        outOfRangeActionCollection.Add(outOfRange, cts.Token);

                    }
                    else
                    {
                        lock (attachedDongles)
                        {
                            // A Connect needs the stored dongle's protocol handler, so it is
                            // queued only if the parent HID device is in attachedDongles; unlike
                            // the Disconnect branch, an unknown device queues nothing.
                            var dongleInfo = attachedDongles.Find(x => x.HidDevice.Equals(tlc.ParentDevice));
                            if (dongleInfo != null)
                            {
                                var outOfRange = new OutOfRangeItem
                                {
                                    ActionType = OutOfRangeItem.ActionTypeEnum.Connect,
                                    Action = () =>
                                    {
                                        // dongleInfo is captured when the item is queued; if the
                                        // dongle is removed before the item runs,
                                        // QueryChildDeviceInfo finds no matching handler and
                                        // returns.
                                        QueryChildDeviceInfo(dongleInfo.GnProtocol);
                                    },
                                    ParentDeviceInstanceId = tlc.ParentDevice.DeviceInstanceId
                                };
                                outOfRangeActionCollection.Add(outOfRange, cts.Token);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //Ignore
                }
            }
        }

        /// <summary>
        /// Turns a tele packet about the headset into a queue item. Data must hold at least three
        /// bytes, Data[1] and Data[2] must match the headset type and name ident, and Data[0]
        /// selects attach or detach; any other packet is ignored, and exceptions are swallowed.
        /// </summary>
        private void OnGnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs e)
        {
            lock (eventLockObject)
            {
                try
                {
                    var packet = e.Packet;
                    var gnpInterface = (IGnProtocol)sender;

                    // Length > 2 ensures Data[0] to Data[2] exist before they are read; a two-byte
                    // packet is ignored without reading them.
                    if (packet.Command == GNP_CMD_TELE && packet.Data.Length > 2 &&
                        packet.Data[1] == GNP_IDENT_TYPE_HEADSET && packet.Data[2] == GNP_IDENT_CON_HEADSET_NAME)
                    {
                        //We have to use a hysterisis because the dongle can send an event of the child device going out-of-range
                        //followed immediatly by event out-of-reange off. If we do not use a little delay to wait for any encountering off-event,
                        //then the child device will reappear on the UI before it disappears again!
                        bool isAttachEvent = false;
                        // isAttachEvent is set in the condition; a detach event leaves it false
                        // and takes the other branch below.
                        if ((isAttachEvent = (packet.Data[0] == GNP_DEVICE_ATTACH_EVENT)) ||
                            packet.Data[0] == GNP_DEVICE_DETACH_EVENT)
                        {
                            lock (attachedDongles)
                            {
                                // The lookup is by protocol handler; packets from a handler that
                                // is not in attachedDongles, because it is not yet stored or
                                // already removed, queue nothing.
                                var dongleInfo = attachedDongles.Find(x => x.GnProtocol.Equals(gnpInterface));
                                if (dongleInfo != null)
                                {
                                    if (isAttachEvent)
                                    {
                                        logger.Write("ChildDeviceScanner.OnGnProtocolEventPacketReceived: GNP_DEVICE_ATTACH_EVENT from address 4");
                                        var outOfRange = new OutOfRangeItem
                                        {
                                            ActionType = OutOfRangeItem.ActionTypeEnum.Connect,
                                            Action = () =>
                                            {
                                                // Queries through the handler that sent the packet,
                                                // which equals dongleInfo.GnProtocol because of the
                                                // lookup above.
                                                QueryChildDeviceInfo(gnpInterface);
                                            },
                                            ParentDeviceInstanceId = dongleInfo.HidDevice.DeviceInstanceId
                                        };
                                        outOfRangeActionCollection.Add(outOfRange, cts.Token);

                                    }
                                    else
                                    {
                                        logger.Write("ChildDeviceScanner.OnGnProtocolEventPacketReceived: GNP_DEVICE_DETACH_EVENT from address 4");
                                        var outOfRange = new OutOfRangeItem
                                        {
                                            ActionType = OutOfRangeItem.ActionTypeEnum.Disconnect,
                                            Action = () =>
                                            {
                                                RemoveChildDeviceFromParent(dongleInfo.HidDevice.DeviceInstanceId);
                                            },
                                            ParentDeviceInstanceId = dongleInfo.HidDevice.DeviceInstanceId
                                        };
                                        outOfRangeActionCollection.Add(outOfRange, cts.Token);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //Ignore
                }
            }
        }

        /// <summary>
        /// Drains the queue one item at a time. A Disconnect runs at once. A Connect waits up to
        /// NOTIFY_HYSTERESIS_LEVEL ms for the next item: if none comes, the Connect runs; if a
        /// Disconnect for the same parent instance ID comes, both are dropped; otherwise both run
        /// in queue order. For example, Connect(A) at 0 ms and Disconnect(A) at 300 ms raise no
        /// events, while Connect(A) followed by Disconnect(B) runs both.
        /// </summary>
        private void ExecuteOutOfRangeActions(CancellationToken ct)
        {
            while (true)
            {
                try
                {
                    //See commentary in OnGnProtocolEventPacketReceived for why we do this.
                    var outOfRange = outOfRangeActionCollection.Take(ct);
                    if (outOfRange.ActionType == OutOfRangeItem.ActionTypeEnum.Connect)
                    {
                        OutOfRangeItem outOfRange2 = null;
                        // The second item taken here gets no hysteresis window of its own, so a
                        // Connect that follows a Connect runs at once.
                        if (outOfRangeActionCollection.TryTake(out outOfRange2, NOTIFY_HYSTERESIS_LEVEL, ct))
                        {
                            // When this condition is false, both items are discarded and that
                            // dongle's child state is left unchanged.
                            if (outOfRange2.ActionType != OutOfRangeItem.ActionTypeEnum.Disconnect ||
                                outOfRange.ParentDeviceInstanceId != outOfRange2.ParentDeviceInstanceId)
                            {
                                outOfRange.Action();
                                outOfRange2.Action();
                            }
                        }
                        else
                        {
                            outOfRange.Action();
                        }
                    }
                    else
                    {
                        outOfRange.Action();
                    }
                }
                catch (OperationCanceledException)
                {
                    //Thats fine, Dispose has been called
                    break;
                }
                catch (Exception ex)
                {
                    // A failed action is logged and the worker goes on with the next one.
                    logger.Write("ChildDeviceScanner.ExecuteOutOfRangeActions: Exception: " + ex);
                }
            }
        }
        /// <summary>
        /// Runs on the worker. It returns early if the dongle is unknown or already has a child,
        /// reads the headset name with up to three attempts, then the type and serial number with
        /// up to three more. The child is recorded even when only the name could be read, in which
        /// case SupportsGnProtocol is false and the type and serial number stay null.
        /// </summary>
        private void QueryChildDeviceInfo(IGnProtocol parentDeviceGnpInterface)
        {
            // Each name attempt sleeps 500 ms before it and, on failure, NOTIFY_HYSTERESIS_LEVEL
            // ms after it, so three failures take about 3 × (500 + 1000) = 4.5 s before the child
            // is ignored.
            var retries = 3;
            string productString = null;
            string serialNumber = null;
            var typeAndSerialQueryOk = false;
            ChildDeviceInfo addedChildInfo = null;


            // This check is made under the lock, but the lock is released during the slow queries
            // below, so AddChildDeviceToParentAndReturnInfo checks again before storing.
            lock (attachedDongles)
            {
                logger.Write("ChildDeviceScanner.QueryChildDeviceInfo");
                var dongleInfo = attachedDongles.Find(x => x.GnProtocol.Equals(parentDeviceGnpInterface));
                if (dongleInfo != null)
                {
                    if (dongleInfo.ChildInfo != null)
                    {
                        logger.Write("ChildDeviceScanner.QueryChildDeviceInfo: Dongle already has a child device.");
                        return;
                    }
                }
                else
                {
                    logger.Write("ChildDeviceScanner.QueryChildDeviceInfo: Unable to find parent dongle.");
                    return;
                }
            }

            //Sometimes the dongle will send a "no response" ack, so when executing the command immediately after the
            //notification, it fails. By adding delays and a couple of retries, this problem disappears in the test-tool.
            while (retries > 0)
            {
                retries--;
                Thread.Sleep(500);
                try
                {
                    productString = ReadConnectedHeadsetName(parentDeviceGnpInterface);
                    break;
                }
                catch (Exception ex)
                {
                    logger.Write("ChildDeviceScanner.QueryChildDeviceInfo exception reading connected headset name: " + ex.Message);
                    productString = null;
                }
                logger.Write("ChildDeviceScanner.QueryChildDeviceInfo: Retry reading connected headset name");
                Thread.Sleep(NOTIFY_HYSTERESIS_LEVEL);
            }

            // Null here means all three name reads threw; the dongle keeps no child and no event
            // is raised.
            if (productString == null)
            {
                logger.Write("ChildDeviceScanner.QueryChildDeviceInfo: Could not get headset name - ignoring child device");
                return;
            }

            // These values are kept only if both queries succeed; a type read that succeeds before
            // a failing serial read is not recorded.
            var majorType = 0;
            var subType = 0;

            retries = 3;
            while (retries > 0)
            {
                retries--;

                try
                {
                    GetDeviceType(parentDeviceGnpInterface, GNP_IDENT_CON_HEADSET_NAME, out majorType, out subType);

                    serialNumber = ReadSerialNumber(parentDeviceGnpInterface, GNP_IDENT_CON_HEADSET_NAME);

                    typeAndSerialQueryOk = true;
                    break;
                }
                catch (DeviceRemovedException)
                {
                    // A removed device ends the query at once without recording the child, while
                    // other failures are retried after a 2 s pause.
                    logger.Write("ChildDeviceScanner.QueryChildDeviceInfo DeviceRemovedException reading type/serialNo");
                    return;
                }
                catch (Exception ex)
                {
                    logger.Write("ChildDeviceScanner.QueryChildDeviceInfo exception reading type/serialNo: " + ex.Message);
                }
                logger.Write("ChildDeviceScanner.QueryChildDeviceInfo: Retry get device type and serial number.");
                // After three failures of other kinds the loop ends with typeAndSerialQueryOk
                // false, and the child is still added, identified by name only.
                Thread.Sleep(2000);
            }

            var childInfo = new InternalChildInfo
            {
                Name = productString,
                SupportsGnProtocol = typeAndSerialQueryOk
            };

            if (typeAndSerialQueryOk)
            {
                childInfo.MajorType = majorType;
                childInfo.SubType = subType;
                childInfo.SerialNumber = serialNumber;
            }


            // Returns null if another Connect stored a child in the meantime or the dongle was
            // removed, in which case no event is raised.
            addedChildInfo = AddChildDeviceToParentAndReturnInfo(parentDeviceGnpInterface, childInfo);

            if (addedChildInfo != null)
            {
                ChildDeviceConnected?.Invoke(addedChildInfo);
            }
        }

        /// <summary>
        /// Stores the child on the dongle found by protocol handler and returns a public snapshot.
        /// It returns null, leaving any existing child in place, if the dongle is gone or already
        /// has a child.
        /// </summary>
        private ChildDeviceInfo AddChildDeviceToParentAndReturnInfo(IGnProtocol parentDeviceGnpInterface,
            InternalChildInfo childInfo)
        {
            ChildDeviceInfo childDeviceInfo = null;

            logger.Write("ChildDeviceScanner.AddChildDeviceToParentAndReturnInfo");
            lock (attachedDongles)
            {
                var dongleInfo = attachedDongles.Find(x => x.GnProtocol.Equals(parentDeviceGnpInterface));
                if (dongleInfo != null)
                {
                    if (dongleInfo.ChildInfo != null)
                    {
                        logger.Write("ChildDeviceScanner.AddChildDeviceToParentAndReturnInfo: dongle already has child info.");
                        return null;
                    }

                    dongleInfo.ChildInfo = childInfo;
                    childDeviceInfo = new ChildDeviceInfo(childInfo.Name, childInfo.SupportsGnProtocol,
                        childInfo.MajorType,
                        childInfo.SubType, childInfo.SerialNumber, dongleInfo.DeviceInfo);
                }
            }

            return childDeviceInfo;
        }

        /// <summary>
        /// Clears the child of the dongle with this instance ID and raises ChildDeviceDisconnected
        /// with a snapshot built before clearing. A missing dongle or a dongle without a child only
        /// produces a log line, so repeated Disconnect items raise at most one event per child.
        /// </summary>
        private void RemoveChildDeviceFromParent(string parentDeviceInstanceId)
        {
            ChildDeviceInfo deviceInfo = null;

            lock (attachedDongles)
            {
                var dongleInfo = attachedDongles.Find(x => x.HidDevice.DeviceInstanceId.Equals(parentDeviceInstanceId));
                if (dongleInfo != null)
                {
                    if (dongleInfo.ChildInfo == null)
                    {
                        logger.Write("ChildDeviceScanner.RemoveChildDeviceFromParent: dongle has no child info.");
                        return;
                    }
                }
                else
                {
                    logger.Write("ChildDeviceScanner.RemoveChildDeviceFromParent: Unable to find parent dongle.");
                    return;
                }

                logger.Write("ChildDeviceScanner.RemoveChildDeviceFromParent");
                deviceInfo = new ChildDeviceInfo(dongleInfo.ChildInfo.Name, dongleInfo.ChildInfo.SupportsGnProtocol, dongleInfo.ChildInfo.MajorType,
                    dongleInfo.ChildInfo.SubType,
                    dongleInfo.ChildInfo.SerialNumber, dongleInfo.DeviceInfo);
                dongleInfo.ChildInfo = null;
            }

            // Raised outside the lock; deviceInfo is not null here because both early returns
            // leave the method before this point.
            ChildDeviceDisconnected?.Invoke(deviceInfo);
        }

        /// <summary>
        /// Sends the attach event addressed to GNP_IDENT_TYPE_HEADSET and ignores any failure, so a
        /// dongle that rejects it is still kept.
        /// </summary>
        private void SendDeviceAttachEvent(IGnProtocol gnp)
        {
            try
            {
                var command = GnpCommands.GnpDeviceAttachEvent;
                command.DestinationAddress = GNP_IDENT_TYPE_HEADSET;
                gnp.SendGnProtocolPacket(command);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends an ident Get carrying the name ident byte and decodes the reply as UTF-8 starting
        /// at Data[1]; errors from the round trip reach the callers, which catch them.
        /// </summary>
        private string ReadConnectedHeadsetName(IGnProtocol gnp)
        {
            var identifyConHeadsetName = new GnpPacket
            {
                DestinationAddress = GNP_IDENT_TYPE_HEADSET,
                Command = Subcommand.IdentCommand,
                Type = GnpPacket.PacketType.Get,
                Data = new[] { GNP_IDENT_CON_HEADSET_NAME }
            };

            var responsePacket = gnp.SendGnProtocolPacketAndWaitForResponse(identifyConHeadsetName);

            return GnpDataSerializer.DeserializeUtf8String(responsePacket.Data, 1, true);
        }

        /// <summary>
        /// The reply holds the serial number length in Data[1] and ASCII characters from Data[2]
        /// onward; for example, Data[1] = 4 and Data[2..5] = 'A','B','C','D' give "ABCD".
        /// </summary>
        private string ReadSerialNumber(IGnProtocol gnp, byte gnpAddress)
        {
            var command = GnpCommands.GnpIdentId;
            command.DestinationAddress = gnpAddress;
            command.SequenceNumber = 0x00;

            var responsePacket = gnp.SendGnProtocolPacketAndWaitForResponse(command);

            return Encoding.ASCII.GetString(responsePacket.Data, 2, responsePacket.Data[1]);
        }

        /// <summary>
        /// Reads the major type from Data[2] and the sub type from Data[3] of the reply; a reply
        /// shorter than four bytes throws IndexOutOfRangeException, which QueryChildDeviceInfo
        /// treats as a failure to retry.
        /// </summary>
        private void GetDeviceType(IGnProtocol gnp, byte gnpAddress, out int majorType, out int subType)
        {
            var command = GnpCommands.GnpIdentType;
            command.DestinationAddress = gnpAddress;
            command.SequenceNumber = 0x00;

            var responsePacket = gnp.SendGnProtocolPacketAndWaitForResponse(command);

            majorType = responsePacket.Data[2];
            subType = responsePacket.Data[3];
        }

        /// <summary>
        /// Unsubscribes the packet handler, then disposes the handler and the HID device. Any
        /// exception is swallowed, and the steps after the one that threw are skipped.
        /// </summary>
        private void DisposeDongleInfo(DongleInfo di)
        {
            try
            {
                di.GnProtocol.GnProtocolEventPacketReceived -= OnGnProtocolEventPacketReceived;
                di.GnProtocol.Dispose();
                di.HidDevice.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Cancelling first stops the worker and makes queue Adds from the event handlers fail
            // and be ignored, before the dongles are disposed below.
            if (cts != null)
            {
                cts.Cancel();
            }

            if (usbDeviceScanner != null)
            {
                usbDeviceScanner.FenlarioUsbHidDeviceAdded -= OnFenlarioHidDeviceAdded;
                usbDeviceScanner.FenlarioUsbHidDeviceRemoved -= OnFenlarioHidDeviceRemoved;
            }

            lock (attachedDongles)
            {
                foreach (var dongleInfo in attachedDongles)
                {
                    DisposeDongleInfo(dongleInfo);
                }

                attachedDongles.Clear();
            }
        }
    }
}
