/*
 * Defines the JSON shapes exchanged with the device: a receipt body built as an ordered list of
 * one-key entries, the reply to a receipt, the device state, and the rows of its tax, department
 * and header tables. Receipt methods fill an AssoReceipt through Add, and PostAsync serializes it.
 * The reply and table classes are filled by PostAsync and GetAsync. The number-to-bool converter
 * is registered only in GetAsync's options.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrisaRix.Hardware.Fiscal
{
    public partial class ASSOFiscalPrinter : IFiscalPrinter, IRawFiscalPrinter
    {
        class NumberToBoolJsonConverter : JsonConverter<bool>
        {
            /// <summary>
            /// A numeric token that fits a byte reads as true when it is 1 and false for any other
            /// value, e.g. 0 or 2. A string, a boolean or a number outside 0 to 255 makes it throw.
            /// In GetAsync replies this applies to every bool property, such as
            /// StatusResponse.IsWrk.
            /// </summary>
            public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                byte val;
                if (reader.TryGetByte(out val))
                {
                    return val == 1;
                }
                else
                {
                    throw new Exception();
                }
                
            }

            public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
            {
                throw new NotImplementedException();
            }
        }

        class AssoReceipt
        {
            public List<object> F { get; set; } = new List<object>();

            /// <summary>
            /// Wraps each entry in an anonymous object whose single property names its kind, so it
            /// serializes as e.g. {"S":{...}}. The first branch excludes R because R derives from
            /// S, so an R goes under the R key. Objects of any other type are dropped without
            /// error, and entries keep call order.
            /// </summary>
            public void Add(object o)
            {
                if (o is S && !(o is R))
                {
                    this.F.Add(new { S = o });
                }
                else if (o is P)
                {
                    this.F.Add(new { P = o });
                }
                else if (o is C)
                {
                    this.F.Add(new { C = o });
                }
                else if (o is D)
                {
                    this.F.Add(new { D = o });
                }
                else if (o is R)
                {
                    this.F.Add(new { R = o });
                }
            }
        }

        class F
        {
            public S S { get; set; }
            public P P { get; set; }
            public C C { get; set; }
            public D D { get; set; }
        }

        class P
        {
            public decimal Sum { get; set; }
            public int no { get; set; }

            public string rrn { get; set; }
            public string card { get; set; }

        }

        class S
        {
            public decimal qty { get; set; }
            public string name { get; set; }
            public decimal price { get; set; }

            public decimal tax { get; set; }

            public int dep { get; set; }
        }

        class R : S
        {
        }


        /// <summary>
        /// The discount methods send sum or prc negative and the surcharge methods send them
        /// positive. The OnTotal methods set all = 1, while the Item methods leave it null. Null
        /// members are left out of the JSON.
        /// </summary>
        class D
        {
            public decimal? sum { get; set; }
            public decimal? prc { get; set; }
            public decimal? subt { get; set; }
            public byte? all { get; set; }
            public int? tax { get; set; }
        }

        class C
        {
            public string cm { get; set; }
        }

        class BaseResponse
        {
            public Err Err { get; set; }
        }

        /// <summary>
        /// Read from the state request with case-insensitive names, and IsWrk must arrive as a 0 or
        /// 1 number. Model, Name and Serial default to empty strings, so when the reply omits them
        /// GetVersionAsync returns "" and TestAsync returns false.
        /// </summary>
        class StatusResponse
        {
            public long Time { get; set; }
            //VERSION ->
            public string Model { get; set; } = "";
            public string Name { get; set; } = "";
            public string Serial { get; set; } = "";
            //VERSION <-
            public int ChkId { get; set; }
            public long JrnTime { get; set; }
            public int CurrZ { get; set; }
            public bool IsWrk { get; set; }
            public byte FskMode { get; set; }
            public int CurrDI { get; set; }
            public IEnumerable<object> Err { get; set; }

        }

        class FiscalResponse : BaseResponse
        {
            public int Id { get; set; }
            public int No { get; set; }
            public int DateTime { get; set; }

            public List<object> F { get; set; }
        }

        /// <summary>
        /// The code string e is compared with fixed codes by the receipt and report methods, and
        /// the receipt methods store it as LastCommandError.
        /// </summary>
        class Err
        {
            public string e { get; set; }
        }

        //TABLE RESPONSE
        class AssoVatRate
        {
            public int id { get; set; }
            public decimal Prc { get; set; }
        }

        //TABLE RESPONSE
        class AssoDepartment
        {
            public int id { get; set; }
            public string Name { get; set; } = "";
            /// <summary>
            /// Holds the id of a tax table row, matched against AssoVatRate.id when departments are
            /// read.
            /// </summary>
            public byte Tax { get; set; }
            public decimal Price { get; set; }
            public decimal MaxPrice { get; set; }
            public decimal Sngl { get; set; }
            public decimal RPrice { get; set; }
        }


        class AssoHeader
        {
            public int id { get; set; }
            public int Param { get; set; }
            public string Line { get; set; }
        }
    }
}
