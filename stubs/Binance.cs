// Stand-in for Binance.Net and CryptoExchange.Net: the REST client (klines, price, orders) and the socket
// client (trade ticks of subscribed symbols, order updates) on the local Market of Market.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Binance.Net.Enums;
using Binance.Net.Objects;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Sockets;

namespace CryptoExchange.Net.Objects
{
	/// <summary>
	/// Error is a string here, whereas in CryptoExchange.Net it is an Error object carrying a code
	/// and a message.
	/// </summary>
	public class WebCallResult<T>
	{
		public bool Success => Error == null;
		public T Data { get; set; }
		public string Error { get; set; }
	}
}

namespace CryptoExchange.Net.Sockets
{
	public class DataEvent<T>
	{
		public T Data { get; set; }
		public DateTime Timestamp { get; set; }
	}
}

namespace Binance.Net.Enums
{
	public enum KlineInterval { OneMinute = 60, OneDay = 86400 }
	public enum OrderSide { Buy, Sell }
	public enum SpotOrderType { Limit, Market }
}

namespace Binance.Net.Objects.Models.Spot
{
	public class BinanceKline : Candle { }
	public class BinancePlacedOrder
	{
		public long Id { get; set; }
		public string Status { get; set; }
		public decimal Price { get; set; }
	}
	public class BinancePrice
	{
		public string Symbol { get; set; }
		public decimal Price { get; set; }
	}
}

namespace Binance.Net.Objects
{
	public class BinanceStreamTrade
	{
		public string Symbol { get; set; }
		public decimal Price { get; set; }
		public DateTime TradeTime { get; set; }
	}
	public class BinanceStreamOrderUpdate
	{
		public long Id { get; set; }
		public string Status { get; set; }
		public decimal Price { get; set; }
		public decimal QuantityFilled { get; set; }
	}
}

namespace Binance.Net.Clients
{
	public class BinanceClient
	{
		public SpotApiClient SpotApi { get; } = new SpotApiClient();
	}

	public class SpotApiClient
	{
		public ExchangeDataClient ExchangeData { get; } = new ExchangeDataClient();
		public TradingClient Trading { get; } = new TradingClient();
	}

	public class ExchangeDataClient
	{
		/// <summary>
		/// This stub never sets Error, so klines always succeed; the real client returns a failed
		/// result when the request or the API fails.
		/// </summary>
		public Task<WebCallResult<IEnumerable<BinanceKline>>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null, int? limit = null)
			=> Task.FromResult(new WebCallResult<IEnumerable<BinanceKline>>
			{
				Data = Market.Candles(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit)
					.Select(c => new BinanceKline { OpenTime = c.OpenTime, OpenPrice = c.OpenPrice, HighPrice = c.HighPrice, LowPrice = c.LowPrice, ClosePrice = c.ClosePrice }).ToList()
			});

		public Task<WebCallResult<BinancePrice>> GetPriceAsync(string symbol)
		{
			var p = Market.Price(symbol);
			return Task.FromResult(new WebCallResult<BinancePrice> { Data = p == null ? null : new BinancePrice { Symbol = symbol, Price = p.Value }, Error = p == null ? $"no price for {symbol}" : null });
		}
	}

	public class TradingClient
	{
		public Task<WebCallResult<BinancePlacedOrder>> PlaceOrderAsync(string symbol, OrderSide side, SpotOrderType type, decimal quantity, decimal? price = null)
		{
			var fill = Market.PlaceOrder(symbol, side.ToString(), quantity, type == SpotOrderType.Market ? null : price, out var error);
			return Task.FromResult(new WebCallResult<BinancePlacedOrder> { Data = fill == null ? null : new BinancePlacedOrder { Id = fill.Id, Status = fill.Status, Price = fill.Price }, Error = error });
		}
	}

	public class BinanceSocketClient
	{
		readonly List<(HashSet<string> symbols, Action<DataEvent<BinanceStreamTrade>> handler)> trades = new();
		readonly List<Action<DataEvent<BinanceStreamOrderUpdate>>> orders = new();
		Thread thread;
		DateTime last = DateTime.Now;

		// false: a handler's exception drops the connection and the stream stops
		public bool AutoReconnect { get; set; } = true;

		public BinanceSocketClient SpotStreams => this;

		/// <summary>
		/// Subscriptions here return a plain Task backed by a polling thread and never fail. The
		/// real client returns a CallResult&lt;UpdateSubscription&gt; over a websocket, which can
		/// fail.
		/// </summary>
		public Task SubscribeToTradeUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<BinanceStreamTrade>> onMessage)
		{
			lock (trades) trades.Add((symbols.ToHashSet(), onMessage));
			return Connect();
		}

		public Task SubscribeToOrderUpdatesAsync(Action<DataEvent<BinanceStreamOrderUpdate>> onOrderUpdate)
		{
			lock (trades) orders.Add(onOrderUpdate);
			return Connect();
		}

		public Task UnsubscribeAllAsync()
		{
			lock (trades) { trades.Clear(); orders.Clear(); }
			return Task.CompletedTask;
		}

		Task Connect()
		{
			if (thread == null)
			{
				last = DateTime.Now;
				thread = new Thread(Stream) { IsBackground = true };
				thread.Start();
			}
			return Task.CompletedTask;
		}

		void Stream()
		{
			while (true)
			{
				var now = DateTime.Now;
				var events = new List<Action>();
				lock (trades)
				{
					foreach (var t in Market.Ticks.Where(t => t.Time > last && t.Time <= now))
						foreach (var s in trades.Where(s => s.symbols.Contains(t.Symbol)))
							events.Add(() => s.handler(new DataEvent<BinanceStreamTrade> { Timestamp = t.Time, Data = new BinanceStreamTrade { Symbol = t.Symbol, Price = t.Price, TradeTime = t.Time } }));
					while (Market.Updates.TryDequeue(out var fill))
						foreach (var (h, f) in orders.Select(h => (h, fill)))
							events.Add(() => h(new DataEvent<BinanceStreamOrderUpdate> { Timestamp = now, Data = new BinanceStreamOrderUpdate { Id = f.Id, Status = f.Status, Price = f.Price, QuantityFilled = f.Quantity } }));
				}
				last = now;
				foreach (var e in events)
				{
					try { e(); }
					catch (Exception ex)
					{
						Console.Error.WriteLine($"socket handler: {ex}");
						if (!AutoReconnect) { thread = null; return; }
					}
				}
				Thread.Sleep(100);
			}
		}
	}
}
