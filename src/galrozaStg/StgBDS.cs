/*
 * Drives a line-based strategy over every item of itemBase, with Start installing a StgItemBDS
 * before IsApply runs. On each quote, an item whose signal is off is set to 停止. Otherwise, when
 * Is畫線記錄 reports a new line, the item drops to 空手 and still goes on in the same pass. Is多空方向O then
 * leads to the market-entry mode, Is多空方向X to the round-trip market take-profit mode, and anything
 * else to ExcuteOther. Order updates go to every item.
 */
using Binance.Net.Objects;
using CryptoExchange.Net.Objects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace calbeTia
{
	public class StgBDS : StgBase
	{
		public enum日周期 BD線畫線日 { get; set; } = enum日周期.每n分;

		public int BD線每n分 { get; set; }

		public int BD線開盤時間 { get; set; }

		public decimal BD線畫線偏移 { get; set; }

		public decimal BD線濾網點 { get; set; }

		public string 直接停利比 { get; set; }

		public bool 限價停利單 { get; set; } = true;

		public int 全部進場口數 { get; set; }

		public int 最多停損次數 { get; set; }

		public string 多進場 { get; set; }

		public string 空進場 { get; set; }

		public string 停損比 { get; set; }

		public string 啟動移停比 { get; set; }

		public string 移停拉回比 { get; set; }

		public StgBDS() 
		{
		}

		public override void Start()
		{
			itemBase = new StgItemBDS();

			IsApply();
			_log.Info($"StgBDS Start");
		}

		public async override Task ExecQuote(QuoteEntry qe)
		{
			if (IsEndStop()) { return; }
			foreach (StgItemBDS sti in itemBase.IList)
			{
				if (!sti.signal.IsOn)
				{
					await sti.Apply狀態(enum狀態.停止);
					continue;
				}

				// Keeps tNextTime at least 1 before any item acts on this quote.
				if (tNextTime<=0)
				{
					tNextTime = 1;
				}
				if (sti.Is畫線記錄(qe))
				{
					await sti.Apply狀態(enum狀態.空手);
				}
				if (sti.bdl.Is多空方向O())
				{
					await sti.Excute市價進場模式(qe);
					continue;
				}
				else if (sti.bdl.Is多空方向X())
				{
					await sti.Excute來回市價停利模式(qe);
					continue;
				}
				else
				{
					await sti.ExcuteOther(qe);
				}
			}
		}

		public override bool IsLimitEnabled()
		{
			return true;
		}

		public override void ApplyOrderUpdate(long orderId, string state, decimal price, decimal partial_filled)
		{
			foreach (StgItemBDS sti in itemBase.IList)
			{
				sti.ApplyOrderUpdate(orderId, state, price, partial_filled);
			}
		}
	}
}
