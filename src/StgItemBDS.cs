/*
 * A trading item for the StgBDS strategy. At configured minutes it draws a reference line (基準價),
 * enters long or short through Apply狀態, and leaves on a stop, a direct take-profit or a trailing
 * pull-back. Every threshold comes from the owning strategy through stg. Is畫線記錄 is the only method
 * that stores the quote price in 現價, so it has to see each quote before the Excute methods, which
 * read that field.
 */
using System.ComponentModel;
using System;
using System.Numerics;
using System.Threading.Tasks;
using Google.Cloud.PubSub.V1;
using Newtonsoft.Json;
using Grpc.Core;
using galrozaOneLib;
using galrozaOne.Ex;
using static calbeTia.Global;
using static calbeTia.StgBDS;
using static calbeTia.StgItemBDS;

namespace calbeTia
{
    public class StgItemBDS : StgItemBase
    {
        [Browsable(false)]
        [JsonIgnore]
        public StgBDS stg => xStg as StgBDS;

        public decimal 基準價 { get; set; }
        /// <summary>
        /// The band around the line: with 基準價 100 and BD線濾網點 5, 目標多 is 105 and 目標空 is 95.
        /// </summary>
        public decimal 目標多 => 基準價 + stg.BD線濾網點;
        public decimal 目標空 => 基準價 - stg.BD線濾網點;
        public int 停損次數 { get; set; }
        /// <summary>
        /// These levels scale 進場價 by a parsed ratio signed by 方向. A long entry at 100 with 停損比
        /// "0.02" has its stop at 98, and a short entry has it at 102. 移停拉回價 scales the running 極值
        /// instead.
        /// </summary>
        public decimal 停損價 => 進場價 * (1 - 方向 * 比(stg.停損比));
        public decimal 極值 { get; set; }
        public decimal 啟動移停價 => 進場價 * (1 + 方向 * 比(stg.啟動移停比));
        public decimal 移停拉回價 => 極值 * (1 - 方向 * 比(stg.移停拉回比));
        public decimal 直接停利價 => 進場價 * (1 + 方向 * 比(stg.直接停利比));

        //the item's line
        [JsonIgnore]
        public StgItemBDS bdl => this;
        /// <summary>
        /// The last price stored by Is画线记录 is read by the other methods; 畫線時點 holds the minute of
        /// the last drawing, so that minute draws only once.
        /// </summary>
        decimal 現價;
        DateTime 畫線時點;

        /// <summary>
        /// An unparsable or empty setting counts as 0, which the entry and exit checks treat as
        /// switched off.
        /// </summary>
        static decimal 比(string s) => decimal.TryParse(s, out var v) ? v : 0;
        /// <summary>
        /// +1 for 作多, -1 for 作空 and 0 otherwise, so one formula serves both sides.
        /// </summary>
        int 方向 => 狀態 == enum狀態.作多 ? 1 : 狀態 == enum狀態.作空 ? -1 : 0;

        /// <summary>
        /// Both require a drawn line (基準價 &gt; 0) and report whether 現價 lies beyond the upper or
        /// lower band edge.
        /// </summary>
        public bool Is多空方向O() => 基準價 > 0 && 現價 > 目標多;
        public bool Is多空方向X() => 基準價 > 0 && 現價 < 目標空;

        //the first quote of each drawing point draws the line
        public bool Is畫線記錄(QuoteEntry qe)
        {
            if (qe.symbol != trading) return false;
            現價 = qe.DecPrice;
            var dt = qe.timestamp;
            // Converts the quote time and BD線開盤時間 (given as HHMM) to minutes since midnight, so
            // 930 becomes 570. In 每n分 mode a drawing point comes every BD線每n分 minutes from the
            // open, at least 1. Otherwise only the open minute counts, either every day or on the
            // weekday equal to the enum value modulo 7.
            int mins = dt.Hour * 60 + dt.Minute, open = stg.BD線開盤時間 / 100 * 60 + stg.BD線開盤時間 % 100;
            bool point = stg.BD線畫線日 == enum日周期.每n分
                ? mins >= open && (mins - open) % Math.Max(stg.BD線每n分, 1) == 0
                : mins == open && (stg.BD線畫線日 == enum日周期.每天 || (int)dt.DayOfWeek == (int)stg.BD線畫線日 % 7);
            // Seconds are dropped, so every quote within the same minute maps to the same 畫線時點 and
            // only the first one draws.
            var at = dt.Date.AddMinutes(mins);
            if (!point || at == 畫線時點) return false;
            畫線時點 = at;
            // A new line resets 極值 to the current price and 停損次數 to 0, which reopens entries that
            // 最多停損次數 had blocked.
            基準價 = 現價 + stg.BD線畫線偏移;
            極值 = 現價;
            停損次數 = 0;
            stg._log.Info($"{trading}|畫線|基準價{基準價}|目標多{目標多}|目標空{目標空}");
            return true;
        }

        //the open position's exits: stop, direct take-profit, trailing pull-back; false: not its quote or it left
        async Task<bool> 檢查出場(QuoteEntry qe)
        {
            // Returns true when the item is flat or its position stays open, so the caller goes on
            // to the entry logic.
            if (qe.symbol != trading) return false;
            if (方向 == 0) return true;
            // 極值 keeps the best price in the position's favour: the highest for a long position,
            // the lowest for a short one.
            if (方向 * (現價 - 極值) > 0) 極值 = 現價;
            // The stop is checked first, then take-profit, then trailing. For a long entry at 100
            // with 啟動移停比 0.05 and 移停拉回比 0.01, trailing arms once 極值 reaches 105; if 極值 is 105, a
            // fall to 103.95 exits.
            string why = 比(stg.停損比) > 0 && 方向 * (現價 - 停損價) <= 0 ? "停損"
                : 比(stg.直接停利比) > 0 && 方向 * (現價 - 直接停利價) >= 0 ? "停利"
                : 比(stg.啟動移停比) > 0 && 方向 * (極值 - 啟動移停價) >= 0 && 方向 * (現價 - 移停拉回價) <= 0 ? "移停"
                : null;
            if (why == null) return true;
            if (why == "停損") 停損次數++;
            stg._log.Info($"{trading}|{why}出場|{現價}|進場價{進場價}|極值{極值}|停損次數{停損次數}");
            await Apply狀態(enum狀態.空手);
            return false;
        }

        async Task 進場(enum狀態 s, string 進場)
        {
            // Enters only from 空手, only with a positive entry setting, and only while the stops
            // since the last line stay under 最多停損次數.
            if (狀態 != enum狀態.空手 || 比(進場) <= 0 || 停損次數 >= stg.最多停損次數) return;
            下單數 = stg.全部進場口數;
            // 極值 restarts at the entry price, so trailing is measured from this entry.
            進場價 = 極值 = 現價;
            await Apply狀態(s);
            stg._log.Info($"{trading}|{(s == enum狀態.作多 ? "多" : "空")}進場|{現價}|基準價{基準價}|下單數{下單數}");
        }

        //above the line: close a short, go long
        public async Task Excute市價進場模式(QuoteEntry qe)
        {
            // An exit on this quote ends the call, so no entry follows on the same quote.
            if (!await 檢查出場(qe)) return;
            // A short position is closed first, so 進場 then sees 空手.
            if (狀態 == enum狀態.作空) await Apply狀態(enum狀態.空手);
            await 進場(enum狀態.作多, stg.多進場);
        }

        //below the line: close a long, go short
        public async Task Excute來回市價停利模式(QuoteEntry qe)
        {
            if (!await 檢查出場(qe)) return;
            // Mirror of the long case: a long position is closed before a short entry is tried.
            if (狀態 == enum狀態.作多) await Apply狀態(enum狀態.空手);
            await 進場(enum狀態.作空, stg.空進場);
        }

        //inside the band: exits only
        public async Task ExcuteOther(QuoteEntry qe) => await 檢查出場(qe);

        public void ApplyOrderUpdate(long orderId, string state, decimal price, decimal partial)
        {
            // Ignores an order id of 0 and any id other than this item's.
            if (orderId == 0 || orderId != this.orderId) return;
            switch (state.ToLower())
            {
                case "filled":
                case "partiallyfilled":
                    // While a position is open, a fill moves 進場價 to the reported price, so the
                    // stop and profit levels follow the actual fill.
                    if (方向 != 0) 進場價 = price;
                    filled = partial;
                    break;
                case "canceled":
                case "rejected":
                    this.orderId = 0;
                    break;
            }
            StgBase.AddStgInfo(this, $"{trading} 訂單 {orderId}: {state}, 價格 {price}, 數量 {partial}");
        }
    }
}
