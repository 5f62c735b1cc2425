/*
 * Declares a read-only collection of media servers and events for servers being added or removed.
 */
using System;
using System.Collections.ObjectModel;
using Linn.Topology;

namespace GarneTia
{
    public interface ILibraryModel
    {
        event EventHandler<EventArgsMediaServer> MediaServerAdded;
        event EventHandler<EventArgsMediaServer> MediaServerRemoved;
        ReadOnlyCollection<MediaServer> MediaServers { get; }
    }
}
