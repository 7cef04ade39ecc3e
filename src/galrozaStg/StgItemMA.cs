/*
 * Item state for StgMA. stg casts xStg, is hidden from grids and JSON, and PreData fills the three
 * decimals.
 */
using Binance.Net.Enums;
using Newtonsoft.Json;
using System.ComponentModel;

namespace calbeTia
{
    public class StgItemMA : StgItemBase
    {
        [Browsable(false), JsonIgnore]
        public StgMA stg => xStg as StgMA;

        public decimal 均線ETH { get; set; }

        public decimal 均線BTC { get; set; }

        public decimal 均線ETHBTC { get; set; }
    }
}
