/*
 * Decodes the fixed nine-byte header at the start of a curve recording into plain fields, reading
 * each value at its offset from start.
 */
using System;

namespace PressDataModel
{
    public class CurveBasicInfo
    {
        //phase da 0
        public int phaseNumber;        //byte 0 Numero progressivo della fase della curva
        public int repetitionsCount;
        public int DimCurveHead;   //byte  2w   “DimTestataCurva”  numero di byte che costituiscono una testata di curva.
        public int DimPunto;    //numero di byte che costituiscono un singolo punto.
        public int size;  //Grandezza in byte dei byte basici delle curve

        public int numMaxCanaliOn;     //byte 4   “NumCanaliSampling” numero massimo di canali attivi, definisce anche il numero massimo di coppie di valori che compongono un punto della curva (più 1 per il tempo).
        public int freqAcquire;       //byte  5w
        public int timeAcquire; //byte  7w

        /// <summary>
        /// Reads bytes start..start+8: single bytes at offsets 0, 1 and 4, and 16-bit words at
        /// offsets 2, 5 and 7 in BitConverter's host order.
        /// </summary>
        public CurveBasicInfo(PressRightFirmwareInfo firmwareInfo, byte[] buffer, int start)
        {
            phaseNumber = buffer[start];
            repetitionsCount = buffer[start + 1];
            DimCurveHead = BitConverter.ToUInt16(buffer, (start + 2));
            numMaxCanaliOn = buffer[start + 4];
            freqAcquire = BitConverter.ToUInt16(buffer, start + 5);
            timeAcquire = BitConverter.ToUInt16(buffer, start + 7);
            // A point takes 2 bytes plus 3 per channel, so 4 channels give 14 bytes per point.
            DimPunto = 2 + numMaxCanaliOn * 3;
            // Fixed at the nine header bytes read above, whatever the buffer holds.
            size = 9; //grandezza in byte dei runtime  di questa struttura        
        }
    }
}
