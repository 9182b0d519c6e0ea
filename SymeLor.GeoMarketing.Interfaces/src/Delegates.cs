/*
 * Callback signatures for firing notifications, draw feedback with the current clip rectangle,
 * event pumping, and routing-hierarchy build progress with percent and ETA.
 */
using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    public delegate void BeforeAndAfterFiringHandler(bool complete);

    public delegate void BeforeDrawFeedbackDelegate();

    public delegate bool BuildRoutingHierarchyCallback(int level, int workLevel, bool active, double percent, DateTime eta);

    public delegate void DoEventsHandler();

    public delegate bool DrawFeedbackDelegate(RECTANGLE currentClipBox);
}
