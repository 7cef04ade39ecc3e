using Binance.Net.Enums;

namespace calbeTia
{
	/// <summary>
	/// Plain order record; coin and basecoin together name the trading pair, e.g. ETH and USDT.
	/// </summary>
	public class ClsOrder
	{
		public string coin; // 幣別全名 例如ETH
		public string basecoin; // 幣別全名 例如USDT
		public decimal qty; // 數量
		public decimal price;// 價格
		public string orderId; // 下單o_id
	}

}
