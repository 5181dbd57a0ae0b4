/*
 * Connection and activity state of a device, used by DeviceStatus and DeviceStatusModel. Numeric
 * values follow declaration order, from Disabled at 0 to Error at 8, but JsonHelper writes them by
 * name. Disabled is therefore the enum default, though both status classes start explicitly at
 * NotReachable.
 */
namespace AutoCopyCommon
{
    /// <summary>
    /// Enum che rappresenta lo stato di connessione di un device,
    /// in modo uniforme per tutti i tipi di device (es. scanner, NAS, OrangePi, ecc).
    /// </summary>
    public enum StatoDispositivo
    {
        Disabled,          // Backup disabilitato per questo device (enabled==false)
        OnLine,            // Device raggiungibile e pronto, nessun errore
        NotReachable,      // PING/TCP non riuscito, non raggiungibile
        NotFound,          // Device non trovato (es. risposta 404 o HttpRequestException)
        WrongPort,         // Device raggiungibile ma porta non disponibile (TCP Connect fallita)
        Working,           // Backup in corso (copia file)
        Searching,          // Copia dei files non in corso e non stiamo facendo il backup, ma stiamo cercando alcune immagini
        BackupCompleted,   // Backup completato
        Error              // Stato di errore generico
    }
}
