using CryptoExchange.Net.Sockets;
using System;

namespace calbeTia
{
    public class QuoteEntry
    {
        public DateTime timestamp;
        public string symbol;
        public decimal price; // 中價用
        public decimal price2; // 買賣價差
    }

}
