/*
 * Opens random entries. Start clears the connector, turns on auto-reconnect and installs
 * StgItemRandBS; no quote timer starts here. For each item with its signal on, a quote whose
 * symbol is coin plus basecoin can trigger a weighted draw, but only while the item's 詢價均價 is 0. A
 * draw of 1 goes long and 0 goes short if the item is 空手 or 停止. Either side records the entry
 * price, time and amount before writing a row.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;
using Binance.Net.Enums;
using System.Buffers;
using System.Collections.Concurrent;
using Google.Api;
using Google.Cloud.Firestore;
using Grpc.Core;

namespace calbeTia
{
	public class StgRandBS : StgBase
    {
		public decimal 進場機率 { get; set; }


        public int 最多口數 { get; set; }

        public StgRandBS()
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

			itemBase = new StgItemRandBS();
			_log.Info($"{this.GetType().Name} Start");
		}

		public async override Task ExecQuote(QuoteEntry qe)
		{
			if (IsEndStop()) { return; }
			// If the first price call throws, both stay 1 and ratio is 0, because every exception
			// is swallowed.
			decimal pBTC = 1;
			decimal pETH = 1;
            try
            {
                pBTC = (decimal)clientFTX.Spot.GetMarketAsync("BTC/USDT").Result.Data.Last;
                pETH = (decimal)clientFTX.Spot.GetMarketAsync("ETH/USDT").Result.Data.Last;
            }
            catch (Exception) { }
			decimal ratio = ((pETH / pBTC - 1) * 100);

			foreach (StgItemRandBS sti in itemBase.IList)
			{
				if (!sti.signal.IsOn)
				{
					await sti.Apply狀態(enum狀態.停止);
					continue;
				}

                // Setting 詢價均價 on entry stops further draws for that item, since this test then
                // fails.
                if (qe.symbol.CompareTo($"{sti.coin}{sti.basecoin}") == 0 && 
					sti.詢價均價==0)
                {
                    // Weights are 進場機率 cast to int and its complement. For example, 30 gives 1
                    // with weight 30 and 0 with 70, while 30.5 truncates to 30 and 69.
                    cDist<int> dist = new cDist<int>(new int[] { 1, 0 }, new int[] { (int)進場機率, (int)(100 - 進場機率) });
                    int pick = dist.NextElement();

                    if (pick >= 1 && (sti.狀態 == enum狀態.空手 || sti.狀態 == enum狀態.停止))
                    {
						sti.詢價均價 = qe.DecPrice;
						sti.模式值 = 0;
						sti.什麼時候進場 = DateTime.Now;
						// The long side keeps 金額 in amount1, and the short side below keeps it in
						// right2Amount.
						sti.amount1 = sti.金額;
                        await sti.Apply狀態(enum狀態.作多);
                        _log.Info($"{qe.symbol}|做多|{sti.買市價買價}|{sti.overprice}|貨比{ratio}|幣{pBTC}|相{pETH}");
                        SqlCmd($"INSERT INTO {SQLTBNAME} values(1,'{SqlText(令牌名稱)}','{SqlText(令牌名稱)}','{qe.timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}','{SqlText(klines_P4)}',110,10,0,0,1,1,1,'{SqlText(qe.symbol)}',0,0,0,0,0,'{SqlText(t操作號碼)}','{SqlText(sti.trading)}',{operation_N},'ETHBTC/USDT','{SqlText(sti.con.IP)}',1,0,0,0,'{qe.price}',0,0,0,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',99,33,55,'v3-南非B',1,'')");
                        operation_N += 1;
                    }
                    else if (pick <= 0 && (sti.狀態 == enum狀態.空手 || sti.狀態 == enum狀態.停止))
                    {
						sti.詢價均價 = qe.DecPrice;
						sti.模式值 = 0;
						sti.什麼時候進場 = DateTime.Now;
						sti.right2Amount = sti.金額;
                        await sti.Apply狀態(enum狀態.作空);
                        _log.Info($"{qe.symbol}|做空|{sti.買市價賣價}|{sti.right2Overval}|貨比|均{均線BTC}|幣{pBTC}|相{pETH}");
                        SqlCmd($"INSERT INTO {SQLTBNAME} values(2,'{sti.coin}','{sti.coin}','{qe.timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}','{SqlText(klines_P4)}',110,10,0,0,1,1,1,'{SqlText(qe.symbol)}',0,0,0,0,0,'{SqlText(t操作號碼)}','{SqlText(sti.trading)}',{operation_N},'ETHBTC/USDT','{SqlText(sti.con.IP)}',1,0,0,0,'{qe.price}',0,0,0,'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',99,33,55,'v4-南非C',1,'')");
                        operation_N += 1;
                    }
                }
            }
		}
	}
}
