/*
 * Presents one channel of a multi-channel PressRightCurve as a curve of its own by forwarding
 * every call with a fixed channel index. The channel is stored one-based and turned back to
 * zero-based on each call. Size and PhaseNumber come from the shared multi-channel object, so
 * every channel view sees the same values.
 */
namespace PressDataModel
{
    public class PressRightCurveSingleChanel
    {
        public PressRightCurve MultiChannel { get; private set; }
        public int ChannelNumber { get; private set; }

        public int Size
        {
            get
            {
                return MultiChannel.Size;
            }
        }

        public int PhaseNumber
        {
            get
            {
                return MultiChannel.PhaseNumber;
            }
        }

        /// <summary>
        /// channel is zero-based, while ChannelNumber exposes it plus one, so 0 becomes 1.
        /// </summary>
        public PressRightCurveSingleChanel(PressRightCurve multiChannel, int channel)
        {
            MultiChannel = multiChannel;
            ChannelNumber = channel + 1;
        }

        public void InitArrayPunti(int size)
        {
            MultiChannel.InitArrayPunti(size, ChannelNumber-1);
        }

        public void NuovoPunto(int indice, double x, double y)
        {
            MultiChannel.NuovoPunto(indice, x, y, ChannelNumber -1);
        }

        public PressRightCurve.CurvePoint GetPoint(int index)
        {
            return MultiChannel.GetPoint(index, ChannelNumber-1);
        }
    }
}
