/*
 * Writes event log entries under the assembly-title source, with a fixed event id for each entry
 * type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Elysium.TransServer.Service
{
    public static class TransServerEventLogger
    {
        static Dictionary<EventLogEntryType, Int32> eventIdDictionary = new Dictionary<EventLogEntryType, Int32>()
		{
            {EventLogEntryType.Information, 810 },
			{EventLogEntryType.Warning, 818 },
			{EventLogEntryType.Error, 819 }
		};

        public static void Write(String eventData, EventLogEntryType eventLevel)
		{
			// Any other entry type, such as an audit type, is not in the dictionary and throws
			// KeyNotFoundException.
			EventLog.WriteEntry(Version.serviceName, eventData, eventLevel, eventIdDictionary[eventLevel]);
		}
    }
}
