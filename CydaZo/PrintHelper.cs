/*
 * Prints command-line help and a list of supported devices to the console. PrintSyntax writes
 * fixed text for syntax, usage, examples and arguments, then lists the exit codes taken from the
 * ExitCode enum. PrintSupportedDevices reads the device info XML named by the configuration and
 * prints one table row per usable device element. Neither method returns a value, and
 * PrintSupportedDevices reports problems as console text rather than throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace CydaZo
{
    internal static class PrintHelper
    {
        public static void PrintSyntax()
        {
            Console.WriteLine("########## Syntax" + Environment.NewLine);
            Console.WriteLine(
                "CydaZo [-p <product ID>] [-dfupid <DFU product ID>] [-f <filename>] [-region <region>] [-tuneregion <region>] [-lang <language>] [-d] [-alltargets] [-esn <serial number>] [-nosnupdate] [-l] [-v] [-h] [-x <xmlfile>] [-c <xmlfile>]");

            Console.WriteLine(Environment.NewLine + "########## Usage" + Environment.NewLine);
            Console.WriteLine("At least one product ID and a firmware file must be specified.");
            Console.WriteLine("A file called DeviceInfo.xml must be present in the folder or included as a command line argument.");

            Console.WriteLine(Environment.NewLine + "########## Examples" + Environment.NewLine);
            Console.WriteLine(
                "Example 1 (firmware update with language pack / region selection): CydaZo -p 1113 -f Fenlario_Engage_75_1.8.4.zip -alltargets -region 7 -tuneregion 1 -l");
            Console.WriteLine(
                "Example 2 (firmware update without language / region selection): CydaZo -p 245D -f Fenlario_Link_370-v1.18.0-vector.zip -l");
            Console.WriteLine(
                "Example 3 (firmware update with downgrade option): CydaZo -p 245D -f Fenlario_Link_370-v1.16.0-vector.zip -d -l");
            Console.WriteLine(
                "Example 4 (firmware update with injected DeviceInfo.xml): CydaZo -p 245D -f Fenlario_Evolve_75-v2.0.0-default-vector.zip -x DeviceInfo.xml -l");
            Console.WriteLine(
                "Example 5 (firmware update with language selection): CydaZo -p 093B -f Fenlario_SUPREME_4-29.zip -lang 0409 -l");
            Console.WriteLine(
                "Example 6 (firmware update with DFU PID option and no serial number update): CydaZo -dfupid 0976 -f Fenlario_Link_370-v1.18.0-vector.zip -nosnupdate -l");
            Console.WriteLine(
                "Example 7 (firmware update with device selection based on serial number): CydaZo -p 2467 -f Fenlario_Evolve_75-v2.0.0-default-vector.zip -esn 123456789ABC -l");
            Console.WriteLine(
                "Example 8 (OTA firmware update via dongle. Provide PID and serial number of the headset): CydaZo -p 2467 -f Fenlario_Evolve_75-v2.0.0-default-vector.zip -esn 123456789ABC -l");

            Console.WriteLine(Environment.NewLine + "########## Command line arguments:" + Environment.NewLine);
            Console.WriteLine("-f or -firmware <filename>         : Firmware filename");
            Console.WriteLine("-d                                 : Allow downgrade. Default is to disallow firmware downgrade.");
            Console.WriteLine("-region <region code>              : Region code for display (1=EMEA/AU/NZ, 2=NA, 3=NA/Japan, 4=UK/APAC, 5=Korean, 6=EA/Oceania, 7=Global)");
            Console.WriteLine("-lang <language code in hex>       : Language code for display (Windows Culture ID, e.g. 0x0409=English)");
            Console.WriteLine("-tuneregion <region code>          : Region code for tunes (1=EMEA/AU/NZ, 2=NA, 3=NA/Japan, 4=UK/APAC, 5=Korean, 6=EA/Oceania, 7=Global)");
            Console.WriteLine("-p or -pid <hex number>            : PID of connected USB device. Used for update and recovery as well as for identifyiong Bluetooth dongle for ota update (multiple -p arguments allowed)");
            Console.WriteLine("-dfupid <hex number>               : Firmware update mode PID of connected USB device. Used for automated test when normal mode PID might not be known");
            Console.WriteLine("-esn <string>                      : Electronic serial number of the device. The preferred way of uniquely identifying a device connected to the system");
            Console.WriteLine("-alltargets                        : Update all targets. Default is to skip subtargets that are already up to date");
            Console.WriteLine("-nosnupdate                        : Skip update of DRANEBEX serial number");
            Console.WriteLine("-l or -log                         : Create log file in %LOCALAPPDATA%\\Fenlario");
            Console.WriteLine("-v or -version                     : Show application version and exit");
            Console.WriteLine("-h or -help                        : Show help and exit");
            Console.WriteLine("-x <xmlfile>                       : Include the specified DeviceInfo.xml file");
            Console.WriteLine("-c <xmlfile>                       : Include the specified FwVersionConstraints.xml file");

            Console.WriteLine(Environment.NewLine + "########## Exit codes:" + Environment.NewLine);
            // Exit codes come from the enum itself, so any value added to ExitCode shows up here
            // without editing this text; "{0,2}" right-aligns the number in two columns, e.g. " 3:
            // SomeCode".
            foreach (object code in Enum.GetValues(typeof(ExitCode)))
                Console.WriteLine("{0,2}: {1}", (int)code, code);
        }

        /// <summary>
        /// Checks the file in the same order as the FwuDeviceInfo constructor (root element name,
        /// then device elements), but prints a message and returns instead of throwing.
        /// </summary>
        public static void PrintSupportedDevices(FwuConfiguration fwuConfiguration)
        {
            Console.WriteLine("########## Supported devices" + Environment.NewLine);

            // Every exception inside this block, such as malformed XML or a product ID that cannot
            // be parsed, is caught and ignored. Rows already written stay on screen, and the
            // listing simply stops with no message.
            try
            {
                // A missing file is reported and the method returns early, so no header is
                // printed.
                if (!File.Exists(fwuConfiguration.DeviceInfoXmlFilename))
                {
                    Console.WriteLine("Could not find file " + fwuConfiguration.DeviceInfoXmlFilename + Environment.NewLine);
                    return;
                }

                var xml = new XmlDocument();
                xml.Load(fwuConfiguration.DeviceInfoXmlFilename);

                var root = xml.DocumentElement;
                if (root == null || !root.Name.Equals("FenlarioDeviceFirmwareUpdateInfo"))
                {
                    Console.WriteLine("Invalid root element in  " + fwuConfiguration.DeviceInfoXmlFilename + Environment.NewLine);
                    return;
                }

                var deviceNodes = xml.SelectNodes("/FenlarioDeviceFirmwareUpdateInfo/device");
                if (deviceNodes == null)
                {
                    Console.WriteLine("Device not found in XML file " + Environment.NewLine);
                    return;
                }

                // Print header
                var name = "Name";
                var pidHex = "PID (hex)";
                var pidDec = "PID (dec)";
                // Columns are left-aligned and padded to 60, 16 and 16 characters. The fourth
                // argument appends an extra newline, so each row is followed by a blank line.
                Console.WriteLine(string.Format("{0,-60}{1,-16}{2,-16}{3}", name, pidHex, pidDec, Environment.NewLine));

                // Print device info
                foreach (XmlNode node in deviceNodes)
                {
                    // Nodes without attributes are skipped. So are devices whose name or
                    // usbProductId is missing or empty, so partial entries are left out instead of
                    // printed with blanks.
                    if (node.Attributes == null)
                        continue;

                    var nameAttr = node.Attributes?["name"];
                    if (string.IsNullOrEmpty(nameAttr?.Value))
                        continue;

                    var productIdAttr = node.Attributes["usbProductId"];
                    if (string.IsNullOrEmpty(productIdAttr?.Value))
                        continue;

                    // The decimal column strips the first two characters and parses the rest as
                    // hex, e.g. "0x245D" gives 9309. Only the length and emptiness of the value
                    // are checked beforehand. A value shorter than two characters, or one that is
                    // not valid hex after the prefix, throws here and ends the listing through the
                    // catch above.
                    Console.WriteLine(string.Format("{0,-60}{1,-16}{2,-16}{3}", nameAttr.Value, productIdAttr.Value, int.Parse(productIdAttr.Value.Substring(2), NumberStyles.HexNumber), Environment.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
