using System;
using System.Linq;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// These helpers turn a build vector into a stack of UpdateTarget jobs, where popping gives
    /// ascending UpdateOrder.
    /// </summary>
    static class SitelUpdateTargets
    {
        /// <summary>
        /// Checks if the given build vector (BV) has the required info needed to update using generic
        /// update.  This doesn't guarantee that generic update will be successful, just that the BV
        /// has the right info needed to update using that method.
        /// </summary>
        /// <param name="buildVectorInfo">Build vector.</param>
        /// <returns>True if valid for generic update, false if not.</returns>
        public static bool IsBuildVectorValidForGenericUpdate(FwBuildVectorReader.FirmwareBuildVector buildVectorInfo)
        {
            // An empty FirmwareFiles list passes, because All returns true for an empty sequence.
            return buildVectorInfo.FirmwareFiles.All(file => file.SitelHidFwuTargetId.HasValue &&
                                                              file.TargetGnpAddress.HasValue &&
                                                              file.UpdateOrder.HasValue);
        }


        /// <summary>
        /// Creates the update order stack from the build vector.
        /// </summary>
        /// <param name="buildVectorInfo">The build vector information.</param>
        /// <param name="updateTargetStack">The update target stack.</param>
        /// <param name="languagePackRegionCode">The language pack region code to use when updating language packs.</param>
        /// <param name="tunePackRegionCode">The tune pack region code to use when updating tune packs.</param>
        /// <param name="skipHeadsetTargets">If true, skip headset targets.</param>
        /// <returns>False if there was a build vector error, otherwise true</returns>
        public static bool PushUpdateTargets(FwBuildVectorReader.FirmwareBuildVector buildVectorInfo, Stack<SitelFirmwareUpdater.UpdateTarget> updateTargetStack,
            int languagePackRegionCode, int tunePackRegionCode, bool skipHeadsetTargets)
        {
            // Targets are collected in a list first so they can be sorted before the stack is
            // filled.
            List<SitelFirmwareUpdater.UpdateTarget> targets = new List<SitelFirmwareUpdater.UpdateTarget>();

            // Go through each build vector entry and convert it to an update target
            foreach (FwBuildVectorReader.FirmwareBuildVector.FirmwareFileInfo file in buildVectorInfo.FirmwareFiles)
            {
                SitelHidFwuWrapper.Target target;

                if (!file.SitelHidFwuTargetId.HasValue ||
                    !file.TargetGnpAddress.HasValue ||
                    !file.UpdateOrder.HasValue)
                {
                    // Can't update unless everything is there, abort target generation
                    return false;
                }
                else if (Enum.IsDefined(typeof(SitelHidFwuWrapper.Target), file.SitelHidFwuTargetId))
                {
                    target = (SitelHidFwuWrapper.Target)file.SitelHidFwuTargetId.Value;
                }
                else
                {
                    // Unknown target means we can't update
                    return false;
                }

                // If this is a language pack and we're updating to a particular language pack, we can skip if this isn't the language pack we're updating to.
                if (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.LanguagePack &&
                    file.RegionId.GetValueOrDefault(0) != languagePackRegionCode)
                {
                    continue;
                }

                // Same for tune pack.
                if (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.TunePack &&
                    file.RegionId.GetValueOrDefault(0) != tunePackRegionCode)
                {
                    continue;
                }

				// Same for headset if told to skip it.
                if (file.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.Headset 
                    && skipHeadsetTargets)
                {
                    continue;
                }
                
                // Every entry is validated before any filtering. A malformed language pack for
                // another region still fails the whole build vector.
                targets.Add(new SitelFirmwareUpdater.UpdateTarget(file.UpdateOrder.GetValueOrDefault(0), target, file.Filename, file.TargetName, file.SubtargetName, file.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.Headset));
            }

            // Sort backwards because we're going to push this sorted list onto a stack, which will reverse the order again so it's forwards.
            targets.Sort((target1, target2) => target2.UpdateOrder.CompareTo(target1.UpdateOrder));

            // The stack is cleared only after all entries are validated, so a false return leaves
            // its existing contents unchanged.
            updateTargetStack.Clear();
            foreach (SitelFirmwareUpdater.UpdateTarget target in targets)
            {
                updateTargetStack.Push(target);
            }

            return true;
        }

        /// <summary>
        /// Creates the update order stack from the build vector, but only if the device is not already up-to-date on that target.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="buildVectorInfo">The build vector information.</param>
        /// <param name="updateTargetStack">The update target stack.</param>
        /// <param name="languagePackRegionCode">The language pack region code to use when updating language packs.</param>
        /// <param name="tunePackRegionCode">The tune pack region code to use when updating tune packs.</param>
        /// <param name="allowNoHeadset">If true, allows the update to proceed without a headset attached if there isn't one.</param>
        /// <returns></returns>
        public static PreconditionStatusCode PushUpdateTargetsThatAreNotUpToDate(IDevice device, FwBuildVectorReader.FirmwareBuildVector buildVectorInfo,
            Stack<SitelFirmwareUpdater.UpdateTarget> updateTargetStack, int languagePackRegionCode, int tunePackRegionCode, bool allowNoHeadset)
        {
            List<SitelFirmwareUpdater.UpdateTarget> targets = new List<SitelFirmwareUpdater.UpdateTarget>();

            // Go through each build vector entry and convert it to an update target
            foreach (FwBuildVectorReader.FirmwareBuildVector.FirmwareFileInfo file in buildVectorInfo.FirmwareFiles)
            {
                SitelHidFwuWrapper.Target target;

                if (!file.SitelHidFwuTargetId.HasValue ||
                    !file.TargetGnpAddress.HasValue ||
                    !file.UpdateOrder.HasValue)
                {
                    // Can't update unless everything is there, abort target generation
                    return PreconditionStatusCode.InvalidBuildVector;
                }
                else if (Enum.IsDefined(typeof(SitelHidFwuWrapper.Target), file.SitelHidFwuTargetId.GetValueOrDefault(0)))
                {
                    target = (SitelHidFwuWrapper.Target)file.SitelHidFwuTargetId.GetValueOrDefault(0);
                }
                else
                {
                    // Unknown target means we can't update
                    return PreconditionStatusCode.InvalidBuildVector;
                }

                // Any failure while reading versions or regions from the device ends the whole
                // scan with a status code. Targets already collected are dropped and the stack is
                // left untouched.
                try
                {
                    Version version;

                    switch (file.ContentId)
                    {
                        case FwBuildVectorReader.FirmwareBuildVector.ContentID.UpdateApplication:
                        case FwBuildVectorReader.FirmwareBuildVector.ContentID.Firmware:
                            // The default of 1 is never used, because the check above returns when
                            // TargetGnpAddress has no value.
                            version = device.GetFirmwareVersion(file.TargetGnpAddress.GetValueOrDefault(1)).Version;
                            break;
                            
                        case FwBuildVectorReader.FirmwareBuildVector.ContentID.Graphics:
                            version = device.GetGraphicsFirmwareVersion(file.TargetGnpAddress.GetValueOrDefault(1));
                            break;

                        case FwBuildVectorReader.FirmwareBuildVector.ContentID.LanguagePack:
                            // If we're targeting some language pack region this isn't, skip it since it doesn't count
                            if (file.RegionId.GetValueOrDefault(0) != languagePackRegionCode)
                            {
                                continue;
                            }

                            int currentLanguagePackRegion = device.GetLanguagePackRegion(file.TargetGnpAddress.GetValueOrDefault(1));
                            // A region mismatch forces version 0.0.0, so the pack is always queued
                            // unless the build vector itself lists 0.0.0. For example, with device
                            // region 2 and requested region 5, the pack is queued whatever version
                            // is installed.
                            if (languagePackRegionCode != currentLanguagePackRegion)
                            {
                                // If the current language pack region doesn't match the requested language pack region, we can use Version 0 and we just need to update
                                version = new Version(0, 0, 0);
                            }
                            else
                            {
                                version = device.GetLanguagePackFirmwareVersion(file.TargetGnpAddress.GetValueOrDefault(1));
                            }
                            break;

                        case FwBuildVectorReader.FirmwareBuildVector.ContentID.TunePack:
                            // If we're targeting some tune pack region this isn't, skip it since it doesn't count
                            if (file.RegionId.GetValueOrDefault(0) != tunePackRegionCode)
                            {
                                continue;
                            }

                            int currentTunePackRegion = device.GetTunePackRegion(file.TargetGnpAddress.GetValueOrDefault(1));
                            if (tunePackRegionCode != currentTunePackRegion)
                            {
                                // If the current tune pack region doesn't match the requested tune pack region, we can use Version 0 and we just need to update
                                version = new Version(0, 0, 0);
                            }
                            else
                            {
                                version = device.GetTunePackFirmwareVersion(file.TargetGnpAddress.GetValueOrDefault(1));
                            }
                            break;

                        // Content types not listed above are never queued and never cause an
                        // error.
                        default:
                            continue;
                    }

                    // If the device is on a different version than the target version, we need to update it
                    if (0 != version.CompareTo(file.Version))
                    {
                        targets.Add(new SitelFirmwareUpdater.UpdateTarget(file.UpdateOrder.GetValueOrDefault(0), target, file.Filename, file.TargetName, file.SubtargetName, file.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.Headset));
                    }
                }
                catch (Exception ex)
                {
                    // GNP address of the unifying receiver
                    const int unifyingReceiverGnpAddress = 10;

                    System.Diagnostics.Trace.WriteLine(string.Format("Exception reading version from GNP address {0}: {1}", file.TargetGnpAddress, ex.Message));
                    // Both checks are needed because GetValueOrDefault alone returns zero when
                    // there is no value. In practice TargetGnpAddress always has a value here,
                    // since missing values return InvalidBuildVector earlier.
                    if (file.TargetGnpAddress.GetValueOrDefault() == unifyingReceiverGnpAddress && file.TargetGnpAddress.HasValue)
                    {
                        // If receiver was down rev, we won't know the device is paired. Add the target anyway if a headset is docked.
                        try
                        {
                            if (device.IsHeadsetDocked())
                            {
                                targets.Add(new SitelFirmwareUpdater.UpdateTarget(file.UpdateOrder.GetValueOrDefault(0), target, file.Filename, file.TargetName, file.SubtargetName, file.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.Headset));
                                continue;
                            }
                            else if (allowNoHeadset)
                            {
                                // If the receiver is down rev and there's no headset, that's OK. Attempt the update because the precondition check relied on it being up to date.
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            // Don't need this being in there if there's no headset attached or the receiver is unpaired/broken
                        }
                    }

                    // Only reached when the unifying receiver check above did not continue: no
                    // headset docked and allowNoHeadset is false, or IsHeadsetDocked threw.
                    if (file.TargetGnpAddress.GetValueOrDefault() == unifyingReceiverGnpAddress && file.TargetGnpAddress.HasValue)
                    {
                        return PreconditionStatusCode.ReceiverNeedsRepair;
                    }

                    return PreconditionStatusCode.DeviceNotUpToDate;
                }
            }

            // Sort backwards because we're going to push this sorted list onto a stack, which will reverse the order again so it's forwards.
            targets.Sort((target1, target2) => target2.UpdateOrder.CompareTo(target1.UpdateOrder));

            updateTargetStack.Clear();
            foreach (SitelFirmwareUpdater.UpdateTarget target in targets)
            {
                updateTargetStack.Push(target);
            }

            return PreconditionStatusCode.Success;
        }

        /// <summary>
        /// Removes the headset update targets from the updateTargetStack.
        /// </summary>
        /// <param name="updateTargetStack">The update target stack.</param>
        public static void RemoveHeadsetUpdateTargets(Stack<SitelFirmwareUpdater.UpdateTarget> updateTargetStack)
        {
            // An empty stack is left as is, with nothing to filter.
            if (0 == updateTargetStack.Count)
            {
                return;
            }

            // Stack.ToArray returns items in pop order, top first, so walking the array from the
            // end pushes them back bottom-up and keeps the original pop order for the targets that
            // remain.
            SitelFirmwareUpdater.UpdateTarget[] targets = updateTargetStack.ToArray();
            updateTargetStack.Clear();
            // The loop preserves order, so only headset targets are removed and the relative order
            // of the rest is unchanged.
            for (int i = targets.Length - 1; i >= 0; --i)
            {
                if (!targets[i].HeadsetTarget)
                {
                    updateTargetStack.Push(targets[i]);
                }
            }
        }
    }
}
