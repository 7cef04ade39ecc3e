/*
 * Trades a coin against BTC from daily averages. Start clears the socket connector, turns on
 * auto-reconnect, installs StgItemMA and starts threadingQuote with 進場時間. Every quote fetches BTC
 * and ETH prices and then calls PreData. On a Monday, PreData loads klines for items whose protect
 * is false and sets their averages and 殖利率. The item loop then opens long or short from the sign
 * of 殖利率 once notice.IsOvertop passes, writing a row through SqlCmd and advancing operation_N.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;
using Binance.Net.Enums;
using System.Buffers;
using CryptoExchange.Net.CommonObjects;
using System.Collections.Concurrent;
using Google.Api;
using Google.Cloud.Firestore;
using Grpc.Core;
using Binance.Net.Objects.Models.Spot;
using galrozaOneLib;

namespace calbeTia
{
	public class StgMA : StgBase
    {
		public int 相對均線N日 { get; set; }

		public int 貨幣均線M日 { get; set; }

		public int 進場時間 { get; set; }

		public StgMA()
        {
        }

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal; null yields null,
		/// which interpolates as an empty string.
		/// </summary>
		private static string SqlText(object value) => value?.ToString()?.Replace("'", "''");

		/// <summary>
		/// StgBase 初始化
		/// </summary>
		public override void Start()
		{
			BsConnector.ClearSubscriptions();
			BsConnector.SetAutoReconnect(true);

			itemBase = new StgItemMA();
			threadingQuote(進場時間);
			_log.Info($"{this.GetType().Name} Start");
		}

		public async override Task PreData()
		{
			foreach (StgItemMA sti in itemBase.IList)
			{
				if (DateTime.Now.DayOfWeek==DayOfWeek.Monday && sti.protect == false)
				{
					// Loads only while 殖利率 is still 0, so a nonzero value is kept.
					if (sti.殖利率==0)
					{
						DateTime date = DateTime.Now.Date;
						DateTime early = DateTime.Now.Date.AddDays(-貨幣均線M日);
                        var klinesUSDT = await client_Spot.SpotApi.ExchangeData.GetKlinesAsync($"{sti.coin}USDT", KlineInterval.OneDay, early, date, 1000);
						var klinesBTC = await client_Spot.SpotApi.ExchangeData.GetKlinesAsync($"{sti.coin}BTC", KlineInterval.OneDay, early, date, 1000);
						// The USDT average is used only when exactly 貨幣均線M日 candles return, and
						// the BTC pair needs at least 相對均線N日; otherwise the item keeps its old
						// values.
						if (klinesUSDT.Success && klinesUSDT.Data!=null && klinesUSDT.Data.Count()==貨幣均線M日)
						{
							decimal eth_avg_val = klinesUSDT.Data.Average(c => c.ClosePrice);
                            if (klinesBTC.Success && klinesBTC.Data != null && klinesBTC.Data.Count() >= 相對均線N日)
							{
                                // share is the percent gap of the USDT average over the
                                // strategy-level 均線BTC. For example, 2100 against 2000 gives 5,
                                // stored negated as 殖利率 -5.
                                decimal share = (eth_avg_val / 均線BTC - 1) * 100;
								sti.均線ETH = eth_avg_val;
								sti.均線BTC = klinesBTC.Data.Last().ClosePrice;
								sti.均線ETHBTC = klinesBTC.Data.TakeLast(相對均線N日).Average(c => c.ClosePrice);
								sti.殖利率 = -share;
							}
						}
					}
				}
				// Set on every pass whether or not data loaded, so the Monday load runs only while
				// protect is still false.
				sti.protect = true;

				await sti.Apply狀態(sti.狀態);
				sti.Apply市價();
			}
		}

		public async override Task ExecQuote(QuoteEntry qe)
		{
			if (IsEndStop()) { return; }
			// Falls back to the Util support values when the market response carries no data.
			decimal pBTC = (await clientFTX.Spot.GetMarketAsync("BTC/USDT")).Data?.Last ?? Util.LastBtcSupport;
			decimal pETH = (await clientFTX.Spot.GetMarketAsync("ETH/USDT")).Data?.Last ?? Util.LastEthSupport;
			decimal ratio = ((pETH / 均線BTC - 1) * 100);

			// PreData runs on every quote, before the item loop.
			await PreData();

			foreach (StgItemMA sti in itemBase.IList)
			{
				sti.Apply市價(pBTC, pETH);

				if (!sti.signal.IsOn)
				{
					await sti.Apply狀態(enum狀態.停止);
					continue;
				}

				// Entry needs the quote symbol to equal coin plus BTC, for example ETHBTC, and the
				// item to be 空手 or 停止. A positive 殖利率 goes long, a negative one goes short, and 0
				// enters neither.
				if (qe.symbol.CompareTo($"{sti.coin}BTC") == 0 && sti.殖利率 > 0 && (sti.狀態 == enum狀態.空手 || sti.狀態 == enum狀態.停止))
				{
					// Bands are 0.5% and 5% of overprice; for example, overprice 0.07 gives
					// 0.00035 and 0.0035.
					if (sti.notice.IsOvertop(qe.DecPrice, sti.overprice * 0.005M, sti.overprice * 0.05M))
                    {
						await sti.Apply狀態(enum狀態.作多);
						SqlCmd($"INSERT INTO {SQLTBNAME} values(1,'{SqlText(令牌名稱)}','{SqlText(令牌名稱)}','{qe.timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}','{SqlText(klines_P4)}',110,10,0,0,1,1,1,'{SqlText(qe.symbol)}',0,0,0,0,0,'{SqlText(t操作號碼)}','{SqlText(sti.trading)}',{operation_N},'ETHBTC/USDT','{SqlText(sti.con.IP)}',1,0,0,0,'{qe.price}',0,0,0,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',99,33,55,'v3-南非B',1,'')");
						// Advanced after each insert so the next row gets the next number.
						operation_N += 1;
						_log.Info($"{qe.symbol}|多進{sti.overprice}|貨比{ratio}|均{均線BTC}|幣{pBTC}|相{pETH}");
					}
				}
				else if (qe.symbol.CompareTo($"{sti.coin}BTC") == 0 && sti.殖利率 < 0 && (sti.狀態 == enum狀態.空手 || sti.狀態 == enum狀態.停止))
				{
					if (sti.notice.IsOvertop(qe.DecPrice, sti.overprice * 0.005M, sti.overprice * 0.05M))
					{
						await sti.Apply狀態(enum狀態.作空);
						SqlCmd($"INSERT INTO {SQLTBNAME} values(2,'{sti.coin}','{sti.coin}','{qe.timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}','{SqlText(klines_P4)}',110,10,0,0,1,1,1,'{SqlText(qe.symbol)}',0,0,0,0,0,'{SqlText(t操作號碼)}','{SqlText(sti.trading)}',{operation_N},'ETHBTC/USDT','{SqlText(sti.con.IP)}',1,0,0,0,'{qe.price}',0,0,0,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',99,33,55,'v4-南非C',1,'')");
						operation_N += 1;
						_log.Info($"{qe.symbol}|空進{sti.overprice}|貨比|均{均線BTC}|幣{pBTC}|相{pETH}");
					}
				}
			}
		}

	}
}
