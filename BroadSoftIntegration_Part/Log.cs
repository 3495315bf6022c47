/*
 * Prefixes each entry with the upper-cased SOFTPHONE_NAME and passes it to the Enterprise Library
 * Logger, which every class here uses for its diagnostics.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace BroadSoftIntegration_Part
{
    public class Log
    {
        public static void Write(string logItem)
        {
            Logger.Write(string.Format("{0} - {1}",
                SoftphoneIntegrationPart.SOFTPHONE_NAME.ToUpper(),
                logItem));
        }

        /// <summary>
        /// Entries from this overload start with "!!!!!". With a null exception the entry ends in
        /// "EXCEPTION" and has no message; otherwise the exception's Message is appended.
        /// </summary>
        public static void Write(string logItem, Exception exception)
        {
            Logger.Write(exception != null
                             ? string.Format("!!!!! {0} - {1} - EXCEPTION MESSAGE:{2}",
                                             SoftphoneIntegrationPart.SOFTPHONE_NAME.ToUpper(), logItem,
                                             exception.Message)
                             : string.Format("!!!!! {0} - {1} - EXCEPTION",
                                             SoftphoneIntegrationPart.SOFTPHONE_NAME.ToUpper(), logItem));
        }
    }
}
