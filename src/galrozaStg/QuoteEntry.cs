/*
 * One quote tick; price stays a string that DecPrice parses on each read, so a non-numeric price
 * throws there.
 */
using CryptoExchange.Net.Sockets;
using System;
using galrozaOneLib;

namespace calbeTia
{
    public class QuoteEntry
    {
        public DateTime timestamp;
        public string symbol;
        public string price; // 中價用
        public string time => Util.FormatDateTime(timestamp);
        public decimal DecPrice => decimal.Parse(price);
        public decimal price2; // 買賣價差
    }

}
