/*
 * Declares a read-only room collection and events for rooms being added or removed.
 */
using System;
using System.Collections.ObjectModel;
using Linn.Topology;

namespace GarneTia
{
    public interface IHouseModel
    {
        event EventHandler<EventArgsRoom> RoomAdded;
        event EventHandler<EventArgsRoom> RoomRemoved;
        ReadOnlyCollection<IRoom> Rooms { get; }
    }
}
