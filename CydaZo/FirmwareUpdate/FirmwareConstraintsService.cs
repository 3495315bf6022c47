/*
 * Loads firmware version constraints from an XML file, checks that its root element is the
 * expected one, and wraps the parsed document in FwVersionConstraints with the same logger.
 */
using CydaZo.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace CydaZo.FirmwareUpdate
{
    public class FirmwareConstraintsService : IFirmwareConstraintsService
    {
        private const string constraintsXmlFilename = "FwVersionConstraints.xml";
        private const string rootElementName = "FirmwareVersionConstraints";

        private readonly ILogger logger;

        public FirmwareConstraintsService(ILogger logger)
        {
            this.logger = logger;
        }

        public FwVersionConstraints LoadConstraintsFromFile(string filename)
        {
            // A null or empty filename falls back to FwVersionConstraints.xml in the directory of
            // the executing assembly; any other value is used as given.
            var effectiveFilename =  string.IsNullOrEmpty(filename)
                ? Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), constraintsXmlFilename)
                : filename;
            logger.LogDebug("Loading FwVersionConstraints from " + effectiveFilename);

            var xdoc = XDocument.Load(effectiveFilename);

            var rootElement = xdoc.Root;
            // Only the root's local name is compared, so a namespace-qualified
            // FirmwareVersionConstraints root is still accepted.
            if (rootElement == null || !rootElement.Name.LocalName.Equals(rootElementName))
            {
                throw new XmlException("Invalid root element in FwVersionConstraints.xml");
            }

            return new FwVersionConstraints(logger, xdoc);
        }
    }
}
