/*
 * Reads the per-phase header that precedes a stored curve from fixed offsets in a byte buffer:
 * phase number, repetitions, header length, active channel count and acquisition timing.
 * CurveBasicInfo decodes these fields in its constructor and also derives the length of one curve
 * point from the channel count. InfoSingolaCurva holds the same fields and has a private helper
 * that fills a new instance from the same offsets. Both report a size of 9 so that a caller can
 * step past the header.
 */
namespace PressDataModel
{
    /// <summary>
    /// Informazioni di base su una curva salvata e la relativa fase nel job.
    /// </summary>
    public class CurveBasicInfo
    {
        /// <summary>
        /// Fase nel job a cui è associata la curva (se nessuna curva è -1)
        /// </summary>
        public int phaseNumber;

        /// <summary>
        /// Numero di ripetizioni per la fase corrente
        /// </summary>
        public int repetitionsCount;

        /// <summary>
        /// Lunghezza testata della curva
        /// </summary>
        public int DimCurveHead;

        /// <summary>
        /// Lunghezza di un punto curva
        /// </summary>
        public int DimPunto;

        /// <summary>
        /// Numero massimo di canali attivi
        /// </summary>
        public int numMaxCanaliOn;

        /// <summary>
        /// Frequenza acquisizione in millesimi di secondo
        /// </summary>
        public int freqAcquire;

        /// <summary>
        /// Somma tempi acquisizione
        /// </summary>
        public int timeAcquire;

        /// <summary>
        /// Dimensione complessiva della sezione rappresentata da questa struttura
        /// </summary>
        public int size;

        /// <summary>
        /// Recupera le informazioni di base di una curva dal buffer specificato a partire dalla posizione specificata.
        /// </summary>
        /// <param name="firmwareInfo">Informazioni sulla versione del firmware</param>
        /// <param name="buffer">Buffer contenente i dati della curva</param>
        /// <param name="start">Posizione di inizio dei dati della curva all'interno del buffer</param>
        public CurveBasicInfo(PressRightFirmwareInfo firmwareInfo, byte[] buffer, int start)
        {
            // Layout used here: phase and repetitions as single bytes at 0 and 1, a 16-bit header
            // length at 2, the channel count at 4, a 16-bit acquisition frequency at 5, and a
            // 16-bit time at 7. Single bytes range from 0 to 255.
            phaseNumber = buffer[start];
            repetitionsCount = buffer[start + 1];
            DimCurveHead = System.BitConverter.ToUInt16(buffer, start + 2);
            numMaxCanaliOn = buffer[start + 4];
            // The frequency spans bytes 5 and 6, as InfoSingolaCurva reads it.
            freqAcquire = System.BitConverter.ToUInt16(buffer, start + 5);
            timeAcquire = System.BitConverter.ToUInt16(buffer, start + 7);
            // A point is 2 bytes plus 3 bytes per active channel: with 4 channels that is 2 + 12 =
            // 14 bytes, and with no channels it is 2.
            DimPunto = 2 + (3 * numMaxCanaliOn);
            // Fixed at 9, which covers the bytes from start through the 16-bit time ending at
            // start+8, so adding size to start skips the header.
            size = 9;
        }
    }

    /// <summary>
    /// Contiene le informazioni di intestazione per una singola curva.
    /// </summary>
    public class InfoSingolaCurva
    {
        /// <summary>
        /// Fase nel job a cui è associata la curva (-1 no curve)
        /// </summary>
        public int phaseNumber;
        /// <summary>
        /// Numero di ripetizioni per questa fase
        /// </summary>
        public int repetitionsCount;

        /// <summary>
        /// Lunghezza testata della curva.
        /// </summary>
        public int DimCurveHead;

        /// <summary>
        /// Numero massimo di canali attivi.
        /// </summary>
        public int numMaxCanaliOn;

        /// <summary>
        /// Frequenza di acquisizione in millesimi di secondo.
        /// </summary>
        public int freqAcquire;

        /// <summary>
        /// Somma dei tempi di acquisizione.
        /// </summary>
        public int timeAcquire;

        /// <summary>
        /// Dimensione complessiva della sezione letta.
        /// </summary>
        public int size;

        /// <summary>
        /// Legge le informazioni di intestazione della fase della curva da un buffer.
        /// </summary>
        /// <param name="buffer">Buffer di origine.</param>
        /// <param name="start">Posizione di inizio da cui leggere.</param>
        /// <returns>Un oggetto InfoSingolaCurva con i valori letti.</returns>
        private InfoSingolaCurva LeggiInfoFaseCurva(byte[] buffer, int start)
        {
            // Reads the header into a new instance that is returned; the object the method is
            // called on is left unchanged.
            InfoSingolaCurva intestazione = new InfoSingolaCurva();
            intestazione.phaseNumber = buffer[start];
            intestazione.repetitionsCount = buffer[start + 1];
            intestazione.DimCurveHead = System.BitConverter.ToUInt16(buffer, start + 2);
            intestazione.numMaxCanaliOn = buffer[start + 4];
            // Here the frequency is read as a 16-bit value spanning bytes 5 and 6.
            intestazione.freqAcquire = System.BitConverter.ToUInt16(buffer, start + 5);
            intestazione.timeAcquire = System.BitConverter.ToUInt16(buffer, start + 7);
            // The field widths add up to 9, the same value CurveBasicInfo uses for size.
            intestazione.size = 1 + 1 + 2 + 1 + 2 + 2;
            return intestazione;
        }

    }

}
