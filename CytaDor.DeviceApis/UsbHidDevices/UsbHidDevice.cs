using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;



namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Identity follows the serial number or device instance id rather than the object reference,
    /// so two instances built from the same device info compare equal.
    /// </summary>
    public class UsbHidDevice : IUsbHidDevice, IDisposable
    {
        bool isLyncCertified;
        bool hasLyncCertificationBeenRead;
        readonly ILogger logger;

        public string Name { get; private set; }
        public VendorId VendorId { get; private set; }
        public ProductId ProductId { get; private set; }
        public FirmwareVersion FirmwareVersion { get; private set; }
        public string SerialNumber { get; private set; }
        public string DeviceInstanceId { get; private set; }
        public bool HasGnProtocolSupport { get; private set; }



        public bool IsMsLyncCertified
        {
            get 
            {
                if (hasLyncCertificationBeenRead == false)
                {
                    if (TopLevelCollections.Count > 0)
                    {
                        // Reading Lync certification from first top level collection
                        TopLevelCollection topLevelCollection = (TopLevelCollection)TopLevelCollections[0];
                        // Certification is read from the first top level collection only, and only
                        // on the first access. Later calls return the cached result.
                        isLyncCertified = topLevelCollection.IsLyncCertified();
                    }

                    // The flag is set even when there are no top level collections, so a device
                    // without any collections reports false and is never queried again.
                    hasLyncCertificationBeenRead = true;
                }

                return isLyncCertified;
            }
        }

        public ReadOnlyCollection<ITopLevelCollection> TopLevelCollections { get; private set; }



        public UsbHidDevice(ILogger logger, UsbHidDeviceInfo deviceInfo)
        {
            this.logger = logger;
            this.Name = deviceInfo.Name;
            this.VendorId = deviceInfo.VendorId;
            this.ProductId = deviceInfo.ProductId;
            this.FirmwareVersion = deviceInfo.FirmwareVersion;
            this.SerialNumber = deviceInfo.SerialNumber.Value;
            this.DeviceInstanceId = deviceInfo.DeviceInstanceId.ToString();
            this.HasGnProtocolSupport = deviceInfo.IsGnProtocolSupported;

            // Collections keep the order given by the device info. That order decides which
            // collection the main usage page lookups and the certification check find first.
            List<ITopLevelCollection> topLevelCollections = new List<ITopLevelCollection>(deviceInfo.TopLevelCollections.Count);
            foreach (UsbHidDeviceInterfaceInfo interfaceInfo in deviceInfo.TopLevelCollections)
            {
                // Each collection receives a reference to this device while the constructor is
                // still running, so it must not rely on members that are assigned later.
                topLevelCollections.Add(new TopLevelCollection(interfaceInfo, this));
            }
            // The list is wrapped as read-only, so the set of collections is fixed for the
            // lifetime of the device.
            this.TopLevelCollections = new ReadOnlyCollection<ITopLevelCollection>(topLevelCollections);
        }


        /// <summary>
        /// Checks to see if a top level collection with a specific usage descriptor exists
        /// </summary>
        /// <param name="mainUsagePage">Main usage page to check for.</param>
        /// <param name="usagePage">HID complete packet will have to have this usage page.</param>
        /// <param name="usage">HID complete packet will have to have this usage.</param>
        /// <param name="usageType">HID complete packet will have to have this usage type.</param>
        /// <param name="reportType">HID complete packet will have to have this report type.</param>
        /// <returns>Returns true if a HID complete packet with the specified match information exists. If no match was can be found false is returned.</returns>
        public bool HasUsage(int mainUsagePage, int usagePage, int usage, UsageType usageType, ReportType reportType)
        {
            // Get top level collection that matches main usage page
            ITopLevelCollection topLevelCollection = TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == mainUsagePage);
            if (topLevelCollection != null)
            {
                // The open state is remembered so that a collection the caller already opened
                // stays open. Only a collection opened here is closed again after the call.
                bool isOpen = topLevelCollection.IsOpen;
                if (isOpen == false)
                {
                    topLevelCollection.Open();
                }
                // The check is made against the single collection found above. Other collections
                // with the same main usage page are never searched.
                bool retVal = topLevelCollection.HasUsage(usagePage, usage, usageType, reportType);
                if (isOpen == false)
                {
                    topLevelCollection.Close();
                }
                return retVal;
            }
            return false;
        }


        /// <summary>
        ///  Sets the output state of HID button (eg. LEDs)
        /// </summary>
        /// <param name="mainUsagePage">HID complete packet has to have this main usage page</param>
        /// <param name="usagePage">Specifies what usage page has to be written to the HID complete packet in order to set the HID button property</param>
        /// <param name="usage">Specifies what usage has to be written to the HID complete packet in order to set the HID button property</param>
        /// <param name="value">Specifies the new state of the HID button (true -> set, false -> unset)</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if there is no top level collection with the specified main usage page</exception>
        public void SetHidButtonOutput(int mainUsagePage, int usagePage, int usage, bool value)
        {
            // If several collections share a main usage page, the first one in device order is
            // used.
            ITopLevelCollection topLevelCollection = TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == mainUsagePage);
            if (topLevelCollection != null)
            {
                bool isOpen = topLevelCollection.IsOpen;
                if (isOpen == false)
                {
                    topLevelCollection.Open();
                }
                topLevelCollection.SetHidButtonOutput(usagePage, usage, value);
                if (isOpen == false)
                {
                    topLevelCollection.Close();
                }
            }
            else
            {
                // Unlike HasUsage, which returns false, the setters and getters treat an unknown
                // main usage page as an argument error.
                throw new ArgumentOutOfRangeException("mainUsagePage");
            }
        }

        /// <summary>
        /// Sets an HID value array output
        /// </summary>
        /// <param name="mainUsagePage">HID complete packet has to have this main usage page</param>
        /// <param name="usagePage">Specifies what usage page has to be written to the HID complete packet in order to set the HID value array</param>
        /// <param name="usage">Specifies what usage has to be written to the HID complete packet in order to set the HID value array</param>
        /// <param name="value">Specifies the new value array</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if there is no top level collection with the specified main usage page</exception>
        public void SetHidValueArrayOutput(int mainUsagePage, int usagePage, int usage, byte[] value)
        {
            ITopLevelCollection topLevelCollection = TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == mainUsagePage);
            if (topLevelCollection != null)
            {
                bool isOpen = topLevelCollection.IsOpen;
                if (isOpen == false)
                {
                    topLevelCollection.Open();
                }
                topLevelCollection.SetHidValueArrayOutput(usagePage, usage, value);
                if (isOpen == false)
                {
                    topLevelCollection.Close();
                }
            }
            else
            {
                // The value array is passed through unchanged; its length and contents are handled
                // by the collection.
                throw new ArgumentOutOfRangeException("mainUsagePage");
            }
        }

        /// <summary>
        /// Gets the value of an HID button feature (eg. LEDS)
        /// </summary>
        /// <param name="mainUsagePage">HID complete packet has to have this main usage page</param>
        /// <param name="usagePage">Specifies what usage page has to be written to the HID complete packet in order to set the HID button property</param>
        /// <param name="usage">Specifies what usage has to be written to the HID complete packet in order to set the HID button property</param>
        /// <returns>Returns true if the specified HID button property is true, false if not</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if there is no top level collection with the specified main usage page</exception>
        public bool GetHidButtonFeature(int mainUsagePage, int usagePage, int usage)
        {
            ITopLevelCollection topLevelCollection = TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == mainUsagePage);
            if (topLevelCollection != null)
            {
                bool isOpen = topLevelCollection.IsOpen;
                if (isOpen == false)
                {
                    topLevelCollection.Open();
                }
                bool retVal = topLevelCollection.GetHidButtonFeature(usagePage, usage);
                if (isOpen == false)
                {
                    topLevelCollection.Close();
                }
                return retVal;
            }
            else
            {
                // A missing collection throws rather than returning false, so false always means
                // the device reported the button as unset.
                throw new ArgumentOutOfRangeException("mainUsagePage");
            }
        }

        /// <summary>
        /// Sets a features to specific state.
        /// </summary>
        /// <param name="mainUsagePage">Main usage page we are looking for</param>
        /// <param name="usagePage">The usage page to search for in the top level collection</param>
        /// <param name="usage">The usage to search for in the top level collection</param>
        /// <param name="value">Value to set</param>
        public void SetHidButtonFeature(int mainUsagePage, int usagePage, int usage, bool value)
        {
            ITopLevelCollection topLevelCollection = TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == mainUsagePage);
            if (topLevelCollection != null)
            {
                bool isOpen = topLevelCollection.IsOpen;
                if (isOpen == false)
                {
                    topLevelCollection.Open();
                }
                topLevelCollection.SetHidButtonFeature(usagePage, usage, value);
                if (isOpen == false)
                {
                    topLevelCollection.Close();
                }
            }
            else
            {
                // No collection with this main usage page exists, so there is nothing to write the
                // feature to.
                throw new ArgumentOutOfRangeException("mainUsagePage");
            }
        }

		public override string ToString()
		{
			// The display name is the device name and may be null if the device info supplied
			// none.
			return this.Name;
		}

		public override bool Equals(object obj)
		{
			if (obj != null)
			{
				UsbHidDevice dev = obj as UsbHidDevice;
				if (dev != null)
				{
                    if (string.IsNullOrEmpty(this.SerialNumber) || string.IsNullOrEmpty(dev.SerialNumber))
                    {
                        // When either side lacks a serial number, identity falls back to the
                        // device instance id. Two devices with equal serials are equal even if
                        // their instance ids differ, for example the same headset seen through a
                        // different port.
                        return this.DeviceInstanceId.Equals(dev.DeviceInstanceId);
                    }
					return this.SerialNumber.Equals(dev.SerialNumber); 
				}
			}
			return false;
		}

		public override int GetHashCode()
		{
            // The hash follows the same preference as Equals: serial number first, then instance
            // id, then the reference-based hash when both are empty.
            if (!string.IsNullOrEmpty(this.SerialNumber))
            {
    			return this.SerialNumber.GetHashCode();
            }
            else if (!string.IsNullOrEmpty(this.DeviceInstanceId))
            {
                return this.DeviceInstanceId.GetHashCode();
            }
            else
            {
                return base.GetHashCode();
            }
		}

		#region IDisposable Members

		public void Dispose()
		{
            // The lock is taken on the shared read-only collection. Other code that locks on the
            // same object cannot run at the same time as disposal.
            lock (TopLevelCollections)
            {
                foreach (ITopLevelCollection collection in TopLevelCollections)
                {
                    // Each collection is disposed whether or not it is currently open.
                    collection.Dispose();
                }
            }
		}

		#endregion
    }
}
