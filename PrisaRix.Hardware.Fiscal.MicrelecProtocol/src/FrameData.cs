/*
 * Holds a message's ordered fields and converts between them and the '/'-separated byte form used
 * on the wire. Writing puts byte 47 ('/') after every field, including the last, and Parse splits
 * a received buffer at that same byte. GetDataLength counts each field's bytes plus one separator,
 * which matches what WriteToStreamAsync emits. The text and hex dumps serve logging.
 */
using System.Threading.Tasks;
using System.IO;
using System;
using System.Collections.Generic;
namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    public class FrameData
    {
        /// <summary>
        /// Σειρά πεδίων μηνύματος
        /// </summary>
        public List<FrameDataField> Fields { get; set; } = new List<FrameDataField>();
        public FrameDataField this[int index] {
            get {
                return Fields[index];
            }
            set {
                Fields[index] = value;
            }
        }

        public bool HasData
        {
            get { return (Fields.Count > 0); }
        }

        public async Task WriteToStreamAsync(Stream stream)
        {
            foreach (FrameDataField x in Fields)
            {
                x.WriteToStream(ref stream);
                await stream.WriteAsync(new byte[] { 47 }, 0, 1);
            }
        }

        /// <summary>
        /// Fields 'AB' and 'C' give 2+1+1+1 = 5, the same count as the written bytes 'AB/C/'.
        /// </summary>
        public ushort GetDataLength()
        {
            ushort result = 0;
            foreach (FrameDataField field in Fields)
            {
                result = (ushort)(result + field.Length);
                result++;
            }
            return result;
        }
        /// <summary>
        /// Δημιουργία FrameData από byte[] (από αποσυμπετεμένο frame)
        /// </summary>
        public static FrameData Parse(byte[] buffer)
        {
            try
            {
                int lastindex = 0;
                int index;
                int len;
                FrameData result = new FrameData();
                // Trace for 'AB//C': the fields are 'AB', then an empty field because index > -1
                // with len 0, then 'C', taken from the remainder once no '/' is left. 'AB/' stops
                // after 'AB' because lastindex reaches the end, so a trailing '/' adds no empty
                // field. An empty buffer yields a FrameData with no fields.
                do
                {
                    index = Array.IndexOf(buffer, (byte)47, lastindex);

                    if (index > -1)
                    {
                        len = index - lastindex;
                    }
                    else
                    {
                        len = buffer.Length - lastindex;
                    }

                    if (len > 0 || index > -1)
                    {
                        byte[] r = new byte[len - 1 + 1];
                        Array.Copy(buffer, lastindex, r, 0, len);
                        FrameDataField field = new FrameDataField(r);
                        result.Fields.Add(field);
                    }

                    lastindex = index + 1;

                } while (!(index == -1 || lastindex == buffer.Length));

                return result;
            }
            catch (Exception ex)
            {
                // Any exception, such as a null buffer reaching Array.IndexOf, makes Parse return
                // null rather than throw.
                return null;
            }
        }
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            foreach (FrameDataField field in Fields)
            {
                builder.Append(field.ReadString());
                builder.Append("/");
            }
            return builder.ToString();
        }
        public string ToStringHex()
        {
            var builder = new System.Text.StringBuilder();
            foreach (FrameDataField field in Fields)
            {
                builder.Append(BitConverter.ToString(field.Buffer).Replace("-", " "));
                builder.Append(' ');
            }
            return builder.ToString();
        }
    }
