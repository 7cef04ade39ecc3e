// Stand-in for the exchange behind Binance.Net and FTX.Net: prices and orders of one local market.
// Ticks come from a CSV file (MARKET_FILE, default market.csv beside the program): seconds,symbol,price,
// seconds counted from when the market is first used (negative: history). Orders fill at once.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CryptoExchange.Net
{
	public class Tick
	{
		public DateTime Time;
		public string Symbol;
		public decimal Price;
	}

	public class Candle
	{
		public DateTime OpenTime;
		public decimal OpenPrice, HighPrice, LowPrice, ClosePrice;
	}

	public class Fill
	{
		public long Id;
		public string Symbol, Side, Status;
		public decimal Quantity, Price;
	}

	public static class Market
	{
		static List<Tick> ticks;
		static long nextOrderId;
		public static readonly ConcurrentQueue<Fill> Updates = new ConcurrentQueue<Fill>();

		public static List<Tick> Ticks
		{
			get
			{
				if (ticks == null) Load(Environment.GetEnvironmentVariable("MARKET_FILE") ?? Path.Combine(AppContext.BaseDirectory, "market.csv"));
				return ticks;
			}
		}

		// reads the file and starts its clock now
		public static void Load(string file)
		{
			var t0 = DateTime.Now;
			ticks = File.ReadAllLines(file).Where(l => l.Trim() != "" && char.IsDigit(l.TrimStart('-')[0])).Select(l => l.Split(','))
				.Select(f => new Tick { Time = t0.AddSeconds(double.Parse(f[0], CultureInfo.InvariantCulture)), Symbol = f[1].Trim(), Price = decimal.Parse(f[2], CultureInfo.InvariantCulture) })
				.OrderBy(t => t.Time).ToList();
		}

		public static decimal? Price(string symbol)
			=> Ticks.LastOrDefault(t => t.Symbol == symbol && t.Time <= DateTime.Now)?.Price;

		// completed candles of the interval whose open time is within [start, end], the last `limit` of them
		public static List<Candle> Candles(string symbol, TimeSpan interval, DateTime? start, DateTime? end, int? limit)
		{
			var now = DateTime.Now;
			var list = Ticks.Where(t => t.Symbol == symbol && t.Time <= now)
				.GroupBy(t => interval.TotalDays >= 1 ? t.Time.Date : new DateTime(t.Time.Ticks - t.Time.Ticks % interval.Ticks))
				.Where(g => g.Key + interval <= now && g.Key >= (start ?? DateTime.MinValue) && g.Key <= (end ?? DateTime.MaxValue))
				.Select(g => new Candle { OpenTime = g.Key, OpenPrice = g.First().Price, HighPrice = g.Max(t => t.Price), LowPrice = g.Min(t => t.Price), ClosePrice = g.Last().Price })
				.ToList();
			return list.Skip(Math.Max(0, list.Count - (limit ?? list.Count))).ToList();
		}

		// fills at its price (market order: price null, the current price); the update follows on the socket stream
		public static Fill PlaceOrder(string symbol, string side, decimal quantity, decimal? price, out string error)
		{
			error = null;
			var p = price ?? Price(symbol);
			if (p == null) error = $"no price for {symbol}";
			else if (quantity <= 0) error = $"invalid quantity {quantity}";
			if (error != null) return null;
			// Fills every order in full at once, where a real exchange can leave a limit order
			// open or partly filled.
			var fill = new Fill { Id = System.Threading.Interlocked.Increment(ref nextOrderId), Symbol = symbol, Side = side, Quantity = quantity, Price = p.Value, Status = "Filled" };
			Updates.Enqueue(fill);
			return fill;
		}
	}
}
