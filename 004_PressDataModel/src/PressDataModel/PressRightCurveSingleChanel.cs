/*
 * Presents one channel of a multi-channel PressRightCurve as if it were a single curve. The view
 * stores the channel as a 1-based ChannelNumber and subtracts 1 on every call it forwards, so the
 * 0-based index given to the constructor is the one that reaches the underlying curve. Size and
 * PhaseNumber are read straight from the shared curve, and points are set and read through it.
 */
using System;

namespace PressDataModel
{
    /// <summary>
    /// This class represents a view of a <see cref="PressRightCurve"/>, providing access to a single channel.
    /// </summary>
    public class PressRightCurveSingleChanel
    {
        /// <summary>
        /// Gets the multi-channel curve associated with this single channel.
        /// </summary>
        public PressRightCurve MultiChannel { get; private set; }

        /// <summary>
        /// Gets the channel number associated with this single channel.
        /// </summary>
        public int ChannelNumber { get; private set; }


        /// <summary>
        /// Gets the size of the multi-channel data for the single channel.
        /// </summary>
        public int Size
        {
            // Not per channel: every view on the same curve reports the same Size.
            get { return MultiChannel.Size; }
        }

        /// <summary>
        /// Gets the phase number of the multi-channel data for the single channel.
        /// </summary>
        public int PhaseNumber
        {
            get { return MultiChannel.PhaseNumber; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="PressRightCurveSingleChanel"/> class.
        /// </summary>
        /// <param name="multiChannel">The multi-channel curve data.</param>
        /// <param name="channel">The channel number (0-based).</param>
        public PressRightCurveSingleChanel(PressRightCurve multiChannel, int channel)
        {
            // The curve is held by reference, not copied, so several views over different channels
            // of one curve work on the same object.
            MultiChannel = multiChannel;
            ChannelNumber = channel + 1; // Convert to 1-based index for user-friendly access
        }

        /// <summary>
        /// Initializes the array of points for the curve.
        /// </summary>
        /// <param name="size">The size of the array to initialize.</param>
        public void InitArrayPunti(int size)
        {
            // Forwards ChannelNumber-1, which restores the 0-based index; a view built with
            // channel 0 passes 0 here.
            MultiChannel.InitArrayPunti(size, ChannelNumber-1);
        }

        /// <summary>
        /// Sets a new point at the specified index in the curve.
        /// </summary>
        /// <param name="indice">The index at which to set the new point.</param>
        /// <param name="x">The x-coordinate of the new point.</param>
        /// <param name="y">The y-coordinate of the new point.</param>
        public void NuovoPunto(int indice, double x, double y)
        {
            MultiChannel.NuovoPunto(indice, x, y, ChannelNumber-1);
        }
        /// <summary>
        /// Retrieves the curve point at the specified index.
        /// </summary>
        /// <param name="index">The index of the point to retrieve.</param>
        /// <returns>The curve point at the specified index.</returns>
        public PressRightCurve.CurvePoint GetPoint(int index)
        {
            // Returns whatever the shared curve holds for this channel at the given index,
            // including points written through any other view of the same channel.
            return MultiChannel.GetPoint(index, ChannelNumber-1);
        }
    }
}
