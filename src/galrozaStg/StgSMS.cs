/*
 * Compares BTC and ETH momentum per item. Start clears the connector, turns on auto-reconnect,
 * installs StgItemSMS and starts threadingQuote with 進場時間. Each quote needs both last prices,
 * otherwise it returns. It then runs PreData, reads daily closes from 動能天數*2 days back, and
 * recomputes momentum, the ETH average and the ETH bottom for items that are 空手 or 停止. On the coin
 * plus USDT quote, higher BTC momentum can open a short and lower BTC momentum a long.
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

namespace calbeTia
{
    public class StgSMS : StgBase
    {
		/// <summary>
		/// Stored as the int t出場濾網 and cast back on read, so the int follows enum出場濾網 declaration
		/// order.
		/// </summary>
		public enum出場濾網 出場濾網
		{
			get
			{
				return (enum出場濾網)t出場濾網;
			}
			set
			{
				t出場濾網 = (int)value;
			}
		}


        public int N日低價 { get; set; }


		public int M日均價 { get; set; }


        public int 動能天數 { get; set; }


        public int 進場時間 { get; set; }

        public StgSMS()
        {
        }

		private static string SqlText(object value) => value?.ToString()?.Replace("'", "''");

		/// <summary>
		/// StgBase 初始化
		/// </summary>
		public override void Start()
		{
			BsConnector.ClearSubscriptions();
			BsConnector.SetAutoReconnect(true);

			itemBase = new StgItemSMS();
			threadingQuote(進場時間);
			_log.Info($"{this.GetType().Name} Start");
		}

		public async override Task PreData()
		{
			foreach (StgItemSMS sti in itemBase.IList)
			{
				// Resets amounts from 金額 on a Monday for an unprotected item; for example, 金額 100
				// gives amount1 100, amount2 150, amount3 100 and right2Amount 150.
				if (DateTime.Now.DayOfWeek==DayOfWeek.Monday && sti.protect == false)
				{
					sti.amount1 = sti.金額;
					sti.amount2 = sti.金額*1.5M;
					sti.amount3 = sti.金額;
					sti.right2Amount = sti.金額*1.5M;
				}
				// Marked on every pass, so the reset runs only while protect is still false.
				sti.protect = true;

				await sti.Apply狀態(sti.狀態);
				sti.Apply市價();
			}
		}

		public async override Task ExecQuote(QuoteEntry qe)
		{
			if (IsEndStop()) { return; }
			var mBTC = (await clientFTX.Spot.GetMarketAsync("BTC/USDT")).Data;
			var mETH = (await clientFTX.Spot.GetMarketAsync("ETH/USDT")).Data;
			// Returns before any item work when either market has no last price.
			if (mBTC?.Last == null || mETH?.Last == null) { return; }
			decimal pBTC = (decimal)mBTC.Last;
			decimal pETH = (decimal)mETH.Last;
			decimal ratio = ((pETH / pBTC - 1) * 100);

			await PreData();
			// For example, 動能天數 3 puts date 6 days before today's midnight. early, 90 days back,
			// starts the average and bottom windows.
			DateTime date = DateTime.Now.Date.AddDays(動能天數 * -2);
			DateTime early = DateTime.Now.Date.AddDays(-90);
			// Takes the close of the daily candle whose open time equals date, blocking on Result.
			decimal btcPrice = client_Spot.SpotApi.ExchangeData.GetKlinesAsync("BTCUSDT", KlineInterval.OneDay, date, date, 5).Result.Data.FirstOrDefault(c => c.OpenTime == date).ClosePrice;
			decimal ethPrice = client_Spot.SpotApi.ExchangeData.GetKlinesAsync("ETHUSDT", KlineInterval.OneDay, date, date, 5).Result.Data.FirstOrDefault(c => c.OpenTime == date).ClosePrice;

			foreach (StgItemSMS sti in itemBase.IList)
			{
				sti.Apply市價(pBTC, pETH);

				if (sti.狀態 == enum狀態.空手 || sti.狀態 == enum狀態.停止)
				{
					// Momentum is the old close divided by the move since. For example, 2000 then
					// 2200 gives 2000/200 = 10, and a fall gives a negative value.
					sti.ETH_momentum = ethPrice / (pETH - ethPrice);
		            // The average and the minimum of up to M日均價 and N日低價 closes from early to date
		            // are cast to int, dropping fractions.
		            sti.ETH_M_avg = (int)client_Spot.SpotApi.ExchangeData.GetKlinesAsync("ETHUSDT", KlineInterval.OneDay, early, date, M日均價).Result.Data.Average(c => c.ClosePrice);
					sti.ETH_N_bottom = (int)client_Spot.SpotApi.ExchangeData.GetKlinesAsync("ETHUSDT", KlineInterval.OneDay, early, date, N日低價).Result.Data.Min(c => c.ClosePrice);
					sti.BTC_momentum = btcPrice / (pBTC - btcPrice);
				}
				

				// Momentum above is refreshed even for items whose signal is off; those are then
				// set to 停止.
				if (!sti.signal.IsOn)
				{
					await sti.Apply狀態(enum狀態.停止);
					continue;
				}

                // 例子 BTCUSDT
                if (qe.symbol.CompareTo($"{sti.coin}USDT") == 0 && (sti.狀態 == enum狀態.空手 || sti.狀態 == enum狀態.停止))
				{
                    // BTC momentum above ETH, for example 10 against 4, opens a short only when
                    // BTC momentum is also positive.
                    if (sti.BTC_momentum - sti.ETH_momentum>0)
					{
						// The gate is given the old BTC close with fixed bands 0.005 and 0.05, not
						// the live quote price.
						if (sti.notice.IsOvertop(btcPrice, 0.005M, 0.05M))
                        {
                            if (sti.BTC_momentum > 0)
                            {
                                await sti.Apply狀態(enum狀態.作空);
                                SqlCmd($"INSERT INTO {SQLTBNAME} values(2,'{sti.coin}','{sti.coin}','{qe.timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}','{SqlText(klines_P4)}',110,10,0,0,1,1,1,'{SqlText(qe.symbol)}',0,0,0,0,0,'{SqlText(t操作號碼)}','{SqlText(sti.trading)}',{operation_N},'ETHBTC/USDT','{SqlText(sti.con.IP)}',1,0,0,0,'{qe.price}',0,0,0,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',99,33,55,'v4',1,'')");
                                operation_N += 1;
                                _log.Info($"{qe.symbol}|底部價{sti.ETH_N_bottom}|ETH動量{sti.ETH_momentum}|BTC動量{sti.BTC_momentum}|貨比{ratio}|幣{pBTC}|相{pETH}");
                            }
                        }
                    }

                    // BTC momentum below ETH opens a long only when BTC momentum is negative;
                    // equal momenta open nothing.
                    if (sti.BTC_momentum - sti.ETH_momentum < 0)
                    {
						if (sti.notice.IsOvertop(ethPrice, 0.005M, 0.05M))
                        {
                            if (sti.BTC_momentum < 0)
                            {
                                await sti.Apply狀態(enum狀態.作多);
                                SqlCmd($"INSERT INTO {SQLTBNAME} values(1,'{SqlText(令牌名稱)}','{SqlText(令牌名稱)}','{qe.timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}','{SqlText(klines_P4)}',110,10,0,0,1,1,1,'{SqlText(qe.symbol)}',0,0,0,0,0,'{SqlText(t操作號碼)}','{SqlText(sti.trading)}',{operation_N},'ETHBTC/USDT','{SqlText(sti.con.IP)}',1,0,0,0,'{qe.price}',0,0,0,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',99,33,55,'v4',1,'')");
                                operation_N += 1;
                                _log.Info($"{qe.symbol}|ETH | 均量{sti.ETH_M_avg}|ETH動量{sti.ETH_momentum}|BTC動量{sti.BTC_momentum}|貨比|幣{pBTC}|相{pETH}");
                            }
                        }
                    }
				}
			}
		}

	}
}
