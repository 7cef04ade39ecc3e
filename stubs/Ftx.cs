// Stand-in for FTX.Net: the spot market price and orders of the futures path, on the local Market of Market.cs.
using System.Threading.Tasks;
using CryptoExchange.Net;
using CryptoExchange.Net.CommonObjects;
using CryptoExchange.Net.Objects;

namespace CryptoExchange.Net.CommonObjects
{
	public class Order
	{
		public string Id { get; set; }
		public string Status { get; set; }
		public decimal Quantity { get; set; }
		public decimal AverageFillPrice { get; set; }
	}
}

namespace FTX.Net.Clients
{
	public class FTXMarket
	{
		public string Name { get; set; }
		public decimal? Last { get; set; }
	}

	public class FTXClient
	{
		public FTXClient Spot => this;

		// market "BTC/USDT" is the pair BTCUSDT
		public Task<WebCallResult<FTXMarket>> GetMarketAsync(string market)
		{
			var p = Market.Price(market.Replace("/", ""));
			return Task.FromResult(new WebCallResult<FTXMarket> { Data = new FTXMarket { Name = market, Last = p }, Error = p == null ? $"no price for {market}" : null });
		}

		/// <summary>
		/// Fills the order at once on the local market and queues its update, unlike the real
		/// client, which only submits the order to the exchange.
		/// </summary>
		public Task<WebCallResult<Order>> PlaceOrderAsync(string market, string side, decimal quantity, decimal? price)
		{
			var fill = Market.PlaceOrder(market.Replace("/", ""), side, quantity, price, out var error);
			return Task.FromResult(new WebCallResult<Order> { Data = fill == null ? null : new Order { Id = fill.Id.ToString(), Status = fill.Status, Quantity = fill.Quantity, AverageFillPrice = fill.Price }, Error = error });
		}
	}
}
