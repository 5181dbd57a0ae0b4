/*
 * Describes one parameter: its name and layout metadata plus the decode and encode delegates that
 * do all type-specific work, with ReadValue and WriteValue simply forwarding to them.
 */
using System;

namespace ParameterModel
{
    public class Parameter
    {
        public string Name { get; }
        public int Address { get; }
        public int BitCount { get; }

        /// <summary>
        /// È la prima posizione (0-indexed) dentro all'ultimo byte representativo. Ad esempio, se "MainVersion" è
        /// un campo a 2 bit e inizia dal 6° bit (index 5) e 7° bit (index 6) dell'intero byte, FirstBit=5 e BitCount=2.
        /// </summary>
        public int FirstBit { get; }

        // Delegato per convertire un array di byte in un oggetto .NET
        public Func<byte[], object> ConvertFromBuffer { get; }

        // Delegato per convertire un oggetto .NET nel byte[]
        public Action<object, byte[]> ConvertToBuffer { get; }

        /// <summary>
        /// No argument is checked; a null delegate makes ReadValue or WriteValue throw
        /// NullReferenceException when called.
        /// </summary>
        public Parameter(
            string name,
            int bitCount,
            int address,
            Func<byte[], object> convertFromBuffer,
            Action<object, byte[]> convertToBuffer,
            int firstBit = 0
        )
        {
            Name = name;
            Address = address;
            BitCount = bitCount;
            FirstBit = firstBit;
            ConvertFromBuffer = convertFromBuffer;
            ConvertToBuffer = convertToBuffer;
        }

        /// <summary>
        /// Decodifica il valore del parametro dal buffer.
        /// </summary>
        public object ReadValue(byte[] buffer)
        {
            // Address, BitCount and FirstBit play no part in reading or writing. The delegate
            // alone decides which bytes are touched, so the metadata only informs callers about
            // the layout.
            return ConvertFromBuffer(buffer);
        }

        /// <summary>
        /// Codifica un valore qualsiasi in byte[] e lo scrive sul buffer.
        /// </summary>
        public void WriteValue(object value, byte[] buffer)
        {
            ConvertToBuffer(value, buffer);
        }
    }
}
