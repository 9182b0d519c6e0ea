namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Implemented by objects whose changes are recorded by the EventHub for replay.
    /// </summary>
    public interface IEventSource
    {
        // objekte, die sich auf verschiedene ebenen vom registrierten Eventhub aus verdrahten, können über
        // eindeutige Pfade identifiziert werden; dieser muss allerdings so gebildet sein, daß er nach dem
        // laden einer EventHub-Session wieder aufgelöst werden kann
        // der NUll-Pfad ist reserviert für die von Hub aus direkt registrierte Session
        // es wird vorgeschlagen, hier in Property- oder Indexer-zugriffe zu verwenden
        // in C# ergibt sich ein Beispiel für einen Identifizierungspfad so:
        // new object[] { UndoStation.ToString(), null, "Layer[" + project.MapLayers.ForegroundLayer.Name + "].Selection.Test = true" }
        object[] ChangePath { get; }

        /// <summary>
        /// Returns whether events of this type are stored for replay.
        /// </summary>
        bool SaveForReplay(EventHub.EventType type);
    }
}
