namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    /// <summary>
    /// A reply: field 0 is the error code (decimal, 0 = OK), fields 1 and 2 the status bytes,
    /// the reply data follows from field 3.
    /// </summary>
    public class ReplyFrame : Frame
    {
        public ReplyFrame(FrameHeader header) : base(header)
        {
        }

        public int ErrorCode
        {
            get
            {
                int code = -1;
                if (Data == null || Data.Fields.Count == 0 || !Data[0].TryReadInt32(ref code)) return -1;
                return code;
            }
        }

        public bool ReplyCodeOK => ErrorCode == 0;

        public Status1 Stat1 => Data.Fields.Count > 1 ? new Status1(Data[1]) : null;

        public Status2 Stat2 => Data.Fields.Count > 2 ? new Status2(Data[2]) : null;

        public override string ToString()
        {
            return Data?.ToString() ?? "";
        }
    }
