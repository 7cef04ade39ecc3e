/*
 * Item state for StgSMS. stg casts xStg to StgSMS, and ExecQuote refills the four settable values
 * while the item is 空手 or 停止.
 */
using Binance.Net.Enums;
using Newtonsoft.Json;
using System.ComponentModel;

namespace calbeTia
{
    public class StgItemSMS : StgItemBase
    {
        [Browsable(false), JsonIgnore]
        public StgSMS stg => xStg as StgSMS;

		public decimal 動能ETH { get; }

		public decimal 動能BTC { get; }

		public decimal M日均價 { get; }

		public decimal N日低價 { get; }

		public decimal ETH_momentum { get; set; }

		public decimal BTC_momentum { get; set; }

		public decimal ETH_M_avg { get; set; }

		public decimal ETH_N_bottom { get; set; }
	}
}
