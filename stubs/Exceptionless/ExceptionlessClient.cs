// Stand-in for the Exceptionless error-reporting client (not served by NuGet): keeps the settings the
// client makes, and reports nothing: Register and SubmitException send no event anywhere.
using System;
using System.Collections.Generic;
using Exceptionless.Models;
using Exceptionless.Plugins;

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        static readonly ExceptionlessClient s_Default = new ExceptionlessClient();

        public static ExceptionlessClient Default
        {
            get { return s_Default; }
        }

        public ExceptionlessConfiguration Configuration { get; } = new ExceptionlessConfiguration();

        /// <summary>
        /// Nothing in this stub raises this event, unlike Exceptionless, which raises it before
        /// each event is sent so handlers can change or cancel it.
        /// </summary>
        public event EventHandler<EventSubmittingEventArgs> SubmittingEvent;

        /// <summary>Sends nothing; no handler for unhandled errors is installed.</summary>
        public void Register(bool showDialog = true)
        {
        }

        /// <summary>Sends nothing.</summary>
        public void SubmitException(Exception exception)
        {
        }
    }

    public class ExceptionlessConfiguration
    {
        public string ApiKey { get; set; }
        public bool IncludeIpAddress { get; set; } = true;
        public bool IncludePrivateInformation { get; set; } = true;
        public TimeSpan? UpdateSettingsWhenIdleInterval { get; set; }
        public bool SessionsEnabled { get; set; }

        /// <summary>
        /// This only sets SessionsEnabled and ignores the heartbeat arguments, unlike
        /// Exceptionless, which also starts session heartbeats when asked.
        /// </summary>
        public void UseSessions(bool sendHeartbeats = true, TimeSpan? heartbeatInterval = null, bool useSessionIdManagement = false)
        {
            SessionsEnabled = true;
        }
    }

    public class EventSubmittingEventArgs : EventArgs
    {
        public EventSubmittingEventArgs(ExceptionlessClient client, Event data, ContextData pluginContextData)
        {
            Client = client;
            Event = data;
            PluginContextData = pluginContextData;
        }

        public ExceptionlessClient Client { get; }
        public Event Event { get; }
        public ContextData PluginContextData { get; }
        public bool IsUnhandledError
        {
            get { return PluginContextData.TryGetValue("@@_IsUnhandledError", out object value) && value is bool b && b; }
        }
        public bool Cancel { get; set; }
    }
}

namespace Exceptionless.Models
{
    public class Event
    {
        public DataDictionary Data { get; set; } = new DataDictionary();
    }

    public class DataDictionary : Dictionary<string, object>
    {
    }
}

namespace Exceptionless.Plugins
{
    public class ContextData : Dictionary<string, object>
    {
    }
}
