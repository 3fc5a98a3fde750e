namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    /// <summary>
    /// A request: the command character is field 0, the caller appends the command's fields.
    /// </summary>
    public class RequestFrame : Frame
    {
        public RequestFrame(char command)
        {
            Data.Fields.Add(new FrameDataField((byte)command));
        }
    }
