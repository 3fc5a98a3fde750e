/*
 * Sends receipt footers through the communication manager as one 'j' frame with six text fields,
 * filling unused slots with " " and ending with a numeric 0 field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrisaRix.Hardware.Fiscal.MicrelecProtocol;

namespace PrisaRix.Hardware.Fiscal
{
    public class InfoCarinaFiscalPrinter : MicrelecFiscalPrinter
    {
		public override int Timeout { get; set; } = 2000;

        public InfoCarinaFiscalPrinter(ICommunicationManager communicationManager) : base(communicationManager)
        {
        }

        public override async Task<bool> SendFootersAsync(List<ReceiptFooter> footers)
        {
            var frame = new RequestFrame('j');
            // Only the first six footers are sent, each cut to 32 characters on the caller's
            // object. A null reply gives false.
            for (int i = 0; i < 6; i++)
            {
                if (i < footers.Count)
                {
                    if (footers[i].Text.Length > 32)
                    {
                        footers[i].Text = footers[i].Text.Substring(0, 32);
                    }
                    frame.Data.Fields.Add(GetDataFieldForFooter(footers[i]));
                }
                else
                {
                    frame.Data.Fields.Add(new FrameDataField(" "));
                }
            }

            frame.Data.Fields.Add(new FrameDataField(0));

            var reply = await communicationManager.SendRequestAsync(frame, Timeout);

            return reply?.ReplyCodeOK ?? false;
        }
    }
}
