/*
 * Plain settings holder whose defaults are empty banner and payment-method lists, a banner timeout
 * of 4000 and the color #FF0000.
 */
using System.Collections.Generic;

namespace LanvaVel
{
    public class KioskSettings
    {
        public string Logo { get; set; }
        public string Moto { get; set; }
        public string[] Banners { get; set; }= [];
       
        public int BannerTimeout { get; set; }  =  4000;

        public IEnumerable<int> PaymentMethods { get; set; } = [];
        public string ColorHex { get; set; }   = "#FF0000";
        

    }
}
