/*
 * Defines the state kept for each strategy item and the base strategy that turns quotes into
 * orders and booked trades. StgBase.ExecQuote either adds an item for each quote and prunes old
 * stopped items (mode BN) or trades directly. The Do...Order methods call DoTrade, which sends the
 * order through Global.agent, then append a record to listTrade and adjust 現金部位 under a lock on
 * listTrade. Exchange order ids flow back into StgItemBase.orderId, where ApplyOrderUpdate matches
 * later status reports. Most members are virtual, so derived strategies replace item creation,
 * quote handling and order rules.
 */
using Binance.Net.Enums;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net.CommonObjects;
using Google.Cloud.Firestore;
using Google.Cloud.PubSub.V1;
using Grpc.Core;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;
using galrozaOneLib;
using galrozaOne.Ex;
using static calbeTia.Global;

namespace calbeTia;

public partial class StgItemBase
{
    /// <summary>
    /// The owning strategy is kept out of JSON, so a deserialised item has no owner until one is
    /// assigned.
    /// </summary>
    [JsonIgnore]
    [ReadOnly(true)]
    public StgBase xStg { get; set; } = null;
    public bool 啟動 { get; set; } = false;  //v.1.0.1
    public int 編號 { get; set; } = 0;
    [JsonConverter(typeof(StringEnumConverter))]
    public enum貨幣2 幣別 { get; set; }
    public int 部位 { get; set; }
    public decimal 下單數 { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum狀態 狀態 { get; set; }
    public string 出場 { get; set; } = "";
    public decimal 進場價 { get; set; } = 0;
    public string 啟動時間 { get; set; } = "";
    public string 停止時間 { get; set; } = "";
    /// <summary>
    /// DoTrade sets this from the exchange reply, and ApplyOrderUpdate finds items by it; canceled
    /// and rejected reports reset it to 0.
    /// </summary>
    public long orderId { get; set; } = 0;     //v.1.0.8d
    public decimal filled { get; set; } = 0;   //v1.0.8d
}

public partial class StgBase
{
    /// <summary>
    /// DoTrade indexes this array by (int) enum貨幣2 values.
    /// </summary>
    [Browsable(false)]
    [JsonIgnore]
    public decimal[] LatestQuotePrice ;  //latest quote price systemizes Binance && MockEx
    [Browsable(false)]
    public List<StgItemBase> listStgItem { get; } = new List<StgItemBase>();
    [Browsable(false)]
    public List<ClsTradeRecord> listTrade { get; } = new List<ClsTradeRecord>();
    /// <summary>
    /// Holds at most one value, the smallest tick passed to AddRequiredTick.
    /// </summary>
    [Browsable(false)]
    [JsonIgnore]
    public List<int> requiredTicks { get; } = new List<int>(); 
    [Browsable(false)]
    [JsonIgnore]
    public decimal requiredOffset { get; set; }

    public string 版本 { get; set; }
    public string 模式 { get; set; }
    /// <summary>
    /// Both look up stgType in static tables, so stgType must be a valid key for each.
    /// </summary>
    public string 策略 => nameofStg[stgType];
    public int 部位 => requiredPosition[stgType];
    public string 用戶 { get; set; }
    public string Server { get; set; }
    public string 交易貨幣 { get; set; }
    /// <summary>
    /// Only BTC pairs with USDT; any other 交易貨幣, including null, gives USD.
    /// </summary>
    public string 基礎貨幣 => (交易貨幣 == "BTC") ? "USDT" : "USD";
    /// <summary>
    /// Sums every item's 下單數 and rounds to 4 decimals, so 0.12344 + 0.1 gives 0.2234.
    /// </summary>
    public decimal 總口數 => Math.Round(listStgItem.Sum(x => x.下單數), 4);

    public enum部位管理 部位管理 { get; set; }
    public decimal 固定口數 { get; set; }
    public decimal 資金淨值 { get; set; }
    [Browsable(false)]
    public decimal 目前報價 { get; set; }
    [Browsable(false)]
    public decimal 現金部位 { get; set; }
    public decimal 槓桿倍數 { get; set; }
    public string 啟動時間 { get; set; }
    public int 開始時間 { get; set; }
    public int 結束時間 { get; set; }
    public int 重啟時間 { get; set; }
    public int 報價間隔 { get; set; }
    public int 報價偏移 { get; set; }
    public string 下單流控 { get; set; }  //v.1.1.3-1
    public int 下單頻率 { get; set; }     //v.1.1.3-1
    public int 每次下單口數 { get; set; }  //v.1.1.3

    /// <summary>
    /// The default returns a blank item and ignores the time and price; strategies override it to
    /// build their own items.
    /// </summary>
    public virtual StgItemBase CreateStgItem(DateTime dt, decimal price)
        => new StgItemBase();
    //v.1.1.2-2
    public virtual async Task StopStgItem(StgItemBase sti, DateTime dt)
    {
        await Task.CompletedTask;
        // The price goes in as text because DoTrade and the order methods parse qe.price.
        var qe = new QuoteEntry { timestamp = dt, price = 目前報價.ToString() };
        switch (sti.狀態)
        {
            case enum狀態.作多:
                await DoSellOrder(sti, Position.Short, qe, StgBase.nameofStop);
                break;
            case enum狀態.作空:
                await DoBuyOrder(sti, Position.Long, qe, StgBase.nameofStop);
                break;
            default:
                Util.AddMessage("UNKOWN ??? in BackToMarket()");
                break;
        }
        sti.停止時間 = Util.FormatDateTime(dt);
        sti.啟動 = false;
    }
    public virtual void Start()
    {
        // The default drops every item, so a start begins with an empty list.
        listStgItem.Clear();
    }
    public virtual async Task PreData()
    {
        await Task.CompletedTask;
    }
    //讀取 報價資料
    public async Task<List<QuoteEntry>> ReadQuoteData(int hm, int days)
    {
        // BN reads price quotes and every other mode reads depth quotes, both for tradeCoin.
        switch (this.模式)
        {
            case "BN":
                return await Service.ReadQuotePrice(tradeCoin, hm, days);
            default:
                return await Service.ReadQuoteDepth(tradeCoin, hm, days);
        }
    }
    //收到新報價的執行程序
    public virtual async Task ExecQuote(QuoteEntry qe)
    {
        switch (this.模式)
        {
            case "BN":
                await Task.CompletedTask;
                // In BN mode each quote adds a new item built from its time and price, and only
                // then does DoQuote run.
                var sti = CreateStgItem(Util.Str2DateTime(qe.time), decimal.Parse(qe.price));
                listStgItem.Add(sti);
                AddStgInfo(sti, $"CreateStgItem: dt={qe.time} price={qe.price}");
                DoQuote(qe);
                //exit Task
                {
                    await Task.CompletedTask;
                    // Removes at most one item per quote. Items are skipped until the first
                    // started one. After it, any stopped item whose run (停止時間 minus 啟動時間) in
                    // minutes times 1000 reaches keepTime[0] is a candidate, and the
                    // earliest-stopped candidate is removed. With keepTime[0] at 60000, the run
                    // must be at least 60 minutes.
                    var running = false;
                    var minDate = DateTime.MaxValue;
                    // The list has at least one entry here, because an item was added above.
                    var minSti = listStgItem[0];
                    foreach (var v in listStgItem)
                    {
                        if (!v.啟動 && !running) continue;
                        running = true;
                        var bTime = Util.Str2DateTime(v.停止時間) - Util.Str2DateTime(v.啟動時間);
                        if (v.啟動 || bTime.TotalMinutes * 1000 < keepTime[0]) continue;
                        if (minDate > Util.Str2DateTime(v.停止時間))
                        {
                            minDate = Util.Str2DateTime(v.停止時間);
                            minSti = v;
                        }
                    }
                    if (running && minDate < DateTime.MaxValue)
                    {
                        AddStgInfo(minSti, $"Remove stg qe.time {qe.time}");
                        listStgItem.Remove(minSti);
                    }
                }
                break;
            default:
                // Other modes trade directly on each quote, with no item and Position.Undefined.
                await DoTrade(null, tradeCoin, Position.Undefined, qe, null);
                break;
        }
    }
    //執行交易下單
    public virtual async Task DoTrade(StgItemBase sti, string token, int position, QuoteEntry qe, string msg, decimal filled = 0)
    {
        // The record takes the local time and the quote price. Without an item, 編號 and 子策略 are 0
        // and 口數 is UNIT_SIZE. Any position other than Long, including Square and Undefined, is
        // recorded as a sell.
        var tr = new ClsTradeRecord()
        {
            編號 = sti?.編號 ?? 0,
            模式 = 模式,
            子策略 = sti?.部位 ?? 0,
            時間 = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
            OrderId = null,
            動作 = (position == Position.Long) ? ActionBuy : ActionSell,
            口數 = sti?.下單數 ?? UNIT_SIZE,
            數量 = 0,
            價格 = decimal.Parse(qe.price),
            成交價 = 0,
            成交方式 = null,
            狀態 = "New",  // New,Filled,PartiallyFilled,Canceled,Rejected
        };
        if (tr.模式 == "BN")
        {
            var price = UNIT_SIZE;  //new add, pow() is 1
            if (sti.幣別 == enum貨幣2.USDTBUSD)
            {
                price = LatestQuotePrice[(int)(enum貨幣2.USDTBUSD)];
            }
            else if (Globals.CRYPTOS.Contains(sti.幣別.ToString()))
            {
                price = (token == "BTC")
                    ? LatestQuotePrice[(int)(enum貨幣2.BTCUSDT)]
                    : LatestQuotePrice[(int)(enum貨幣2.ETHUSDT)];
            }
            //v.1.1.8-6 change tr.口數 to KEEP unit point based!!
            tr.數量 = ClsUtil.Round(filled + sti.下單數 * (decimal)Math.Pow(10, Global.setting.GetUnit(Global.account.token).ToString().Length - 2),
                Global.setting.GetUnit(Global.account.token));
            tr.價格 = qe.DecPrice;
            // The agent holds the record as CurrenTrade while it builds the order. A reply other
            // than Success clears it, and nothing is sent.
            Global.agent.CurrenTrade = tr;
            var retV = await Global.agent.SendTradeMessage(TeleMessage.ACTION_BUILD_BTUS_ORDER, tr);
            //clear and return while agent failed
            if (retV != "Success")
            {
                Util.AddMessage("BUIL_BTCUSDT_ORDER({0},{1}) return value = {2}!!!", tr.動作, tr.數量, retV);
                Global.agent.CurrenTrade = null;
                return;
            }
            // The agent's copy supplies 幣別 and 基礎貨幣, which the Binance order methods join to name
            // the trading pair.
            var inner = Global.agent.CurrenTrade;
            tr.基礎貨幣 = inner.基礎貨幣;
            tr.幣別 = inner.幣別;
            // IsLimitEnabled, which strategies may override, chooses a limit or a market order. An
            // order id that comes back is stored on the item for ApplyOrderUpdate.
            await (IsLimitEnabled() ? DoBinanceOrder(tr) : DoBinanceMarketOrder(tr));
            if (tr.OrderId != null) sti.orderId = long.Parse(tr.OrderId);
        }
        else
        {
            // Outside BN the agent first fetches a price, then builds and sends the order, and a
            // non-null reply from either of the first two steps stops the trade. The result is
            // logged and always sent to Firestore; when its status is not dealt, a copy with 數量
            // set to 0 is sent instead.
            msg = $"{msg}[{sti?.幣別 ?? enum貨幣2.USDTBUSD}]";
            //取得成交價，return value = "ERROR" for NOT ready
            if (Global.agent.SendTeleMessage(TeleMessage.ACTION_GET_F_PRICE, tr) != null)
            {
                Util.AddMessage("GET_F_PRICE({0}) returned ERROR !", tr.幣別);
                return;
            }
            //開始下單
            Global.agent.CurrenTrade = tr;
            if (Global.agent.SendTeleMessage(TeleMessage.ACTION_BUILD_F_ORDER) != null)
            {
                Util.AddMessage("BUILD_F_ORDER() returned ERROR !");
                return;
            }
            var ret = Global.agent.SendTradeMessage(TeleMessage.ACTION_SEND_F_ORDER);
            //成交回報
            Util.AddMessage($"ACTION_SEND_F_ORDER() Order id = {ret.OrderId}, Closed = {(ret.狀態.IsUndealt() ? "N" : "Y")}, 數量 = {ret.數量}, 價格 = {ret.價格}, 成交= {ret.成交價}");
            StgBase.AddStgInfo(sti, $"訂單成交：{ret.動作}, 數量 = {ret.數量}, 成交 = {ret.狀態} => {ret.OrderId}");
            //send data to firestore anyway
            await Global.firestore.SendTradeData(
                ret.狀態.IsDealt()
                ? ret
                : new ClsTradeRecord()
                {
                    時間 = ret.時間,
                    模式 = ret.模式,
                    動作 = ret.動作,
                    口數 = ret.口數,
                    數量 = 0,
                    OrderId = ret.OrderId,
                    價格 = ret.價格,
                    成交價 = ret.成交價,
                    狀態 = ret.狀態,
                });
        }
    }
    public async Task DoBinanceOrder(ClsTradeRecord tr)
    {
        // Reads the pair by reflection from a static property of Enum現貨交易對 named by the coin
        // followed by the base, so BTC and USDT give BTCUSDT. An unknown name makes GetProperty
        // return null, and GetValue then throws.
        var pair = typeof(Enum現貨交易對).GetProperty(tr.幣別 + tr.基礎貨幣).GetValue(null) as Enum現貨交易對;
        ////POSTION 0:Long,1:Short
        (var ret, var info) = await Global.agent.SendOrderAsync(pair, tr.動作, tr.數量, tr.價格);
        Util.AddMessage("DoBinanceOrder() SendBinanceOrderAsync return value = {0} !!!", ret);
        // Only an info of Success continues. The order id is stored as text in tr.OrderId, and
        // DoTrade parses it back onto the item.
        if (info != "Success")
        {
            Util.AddMessage($"DoBinanceOrder() SendBinanceOrderAsync({tr.幣別}, {tr.動作}, {tr.數量}, {info}) return value = {ret}!!!");
            return;
        }
        var sb = new StringBuilder();
        tr.OrderId = ret.ToString();
        tr.數量 = 0;
        sb.Append(string.Format("委託交易：{0}, 數量 = {1}, 價格 = {2}", tr.動作, tr.數量, tr.價格));
        // Values are rounded to the coin's unit only when the record's status counts as dealt.
        if (tr.狀態.IsDealt())
        {
            var precission = Global.setting.GetUnit(Global.account.token);
            tr.數量 = ClsUtil.Round(tr.數量, precission);
            tr.價格 = ClsUtil.Round(tr.價格, precission);
            tr.成交價 = ClsUtil.Round(tr.成交價, precission);
            sb.Append($", 成交 = {tr.狀態}");
            sb.Append($", OrderID = {tr.OrderId}");
        }
        AddStgInfo(null, sb.ToString());
    }
    /// <summary>
    /// Follows the same steps as DoBinanceOrder, but places the order through SendMarketOrderAsync.
    /// </summary>
    public async Task DoBinanceMarketOrder(ClsTradeRecord tr)   //v.1.3.8
    {
        var pair = typeof(Enum現貨交易對).GetProperty(tr.幣別 + tr.基礎貨幣).GetValue(null) as Enum現貨交易對;
        ////POSTION 0:Long,1:Short
        (var ret, var info) = await Global.agent.SendMarketOrderAsync(pair, tr.動作, tr.數量, tr.價格);
        Util.AddMessage("DoBinanceMarketOrder() SendBinanceOrderAsync return value = {0} !!!", ret);
        if (info != "Success")
        {
            Util.AddMessage($"DoBinanceMarketOrder() SendBinanceOrderAsync({tr.幣別}, {tr.動作}, {tr.數量}, {info}) return value = {ret}!!!");
            return;
        }
        var sb = new StringBuilder();
        tr.OrderId = ret.ToString();
        tr.數量 = 0;
        sb.Append(string.Format("委託交易：{0}, 數量 = {1}, 價格 = {2}", tr.動作, tr.數量, tr.價格));

        if (tr.狀態.IsDealt())
        {
            var precission = Global.setting.GetUnit(Global.account.token);
            tr.數量 = ClsUtil.Round(tr.數量, precission);
            tr.價格 = ClsUtil.Round(tr.價格, precission);
            tr.成交價 = ClsUtil.Round(tr.成交價, precission);
            sb.Append($", 成交 = {tr.狀態}");
            sb.Append($", OrderID = {tr.OrderId}");
        }
        AddStgInfo(null, sb.ToString());
    }

    //作多下單
    public virtual async Task DoBuyOrder(StgItemBase sti, int pos, QuoteEntry qe, string msg)  //v.1.1.8-5
    {
        StgBase.AddStgInfo(sti, $"DoBuyOrder: {qe?.time ?? "null"}, {qe?.price ?? "null"}");
        switch (this.模式)
        {
            case "BN":
            case "TW":
            default:
                // A zero or negative 下單數 falls back to the BTC unit size; an item whose 幣別 is
                // USDTBUSD sends no order and books nothing.
                var tokenVol = (sti.下單數 > 0) ? sti.下單數 : setting.unitSize.BTC;
                if (sti.幣別 != enum貨幣2.USDTBUSD)   //v.1.1.8-5 not buy USDTBUSD
                {
                    await DoTrade(sti, this.交易貨幣, pos, qe, $"策略執行 {msg} 作多：{qe.time}, {qe.price}");
                }
                // The lock covers both listTrade and 現金部位, so the record and its cash change land
                // together for any code that also locks listTrade.
                lock (listTrade)
                {
                    if (tokenVol > 0 && sti.幣別 != enum貨幣2.USDTBUSD)   //v.1.1.8-5
                    {
                        //update current cash position
                        現金部位 -= tokenVol * decimal.Parse(qe.price);   //with USDT/BUSD position
                        // Checked in debug builds only: the cash balance may fall at most 0.01
                        // below zero.
                        System.Diagnostics.Debug.Assert(現金部位 >= -0.01M);
                        var record = new ClsTradeRecord()
                        {
                            編號 = sti.編號,
                            模式 = 模式,
                            子策略 = sti.部位,
                            時間 = qe.time,
                            動作 = StgBase.ActionBuy,
                            口數 = sti.下單數,
                            基礎貨幣 = this.基礎貨幣,
                            幣別 = this.交易貨幣,
                            數量 = tokenVol,
                            價格 = decimal.Parse(qe.price),
                            成交價 = decimal.Parse(qe.price),
                            成交方式 = "taker",   //maker,taker
                            狀態 = "New",         //New,PartiallyFilled,Filled,
                        };
                        StgBase.AddStgInfo(sti, $"listTrade.Add: {record.時間} {record.動作}, {record.數量} => {record.價格}");
                        listTrade.Add(record);
                        // Only the BIG strategy also appends the serialised record to a data file
                        // named from the mode, coin and strategy.
                        if (GetStrategyId(stgType) == StgType.BIG)
                        {
                            Util.AppendString(
                                Util.MakePath("Data", 模式, 交易貨幣, StgBase.nameofStg[stgType]) + Util.FileExtTradingData,
                                Util.SerializeObject(record));
                        }
                    }
                }
                break;
        }
    }
    //作空下單
    public virtual async Task DoSellOrder(StgItemBase sti, int pos, QuoteEntry qe, string msg)
    {
        // Mirrors DoBuyOrder, except that it adds volume times price to 現金部位 and books a sell,
        // with no lower bound on cash.
        switch (this.模式)
        {
            case "BN":
            case "TW":
            default:
                if (sti.幣別 != enum貨幣2.USDTBUSD)   //v.1.1.8-5 not sell USDTBUSD
                {
                    await DoTrade(sti, this.交易貨幣, pos, qe, $"策略執行 {msg} 作空：{qe.time}, {qe.price}");
                }
                var tokenVol = (sti.下單數 > 0) ? sti.下單數 : setting.unitSize.BTC;
                lock (listTrade)
                {
                    if (tokenVol > 0 && sti.幣別 != enum貨幣2.USDTBUSD)
                    {
                        //update current cash position
                        現金部位 += tokenVol * decimal.Parse(qe.price);  //with USDT/BUSD position
                        var record = new ClsTradeRecord()
                        {
                            編號 = sti.編號,
                            模式 = 模式,
                            子策略 = sti.部位,
                            時間 = qe.time,
                            動作 = StgBase.ActionSell,
                            口數 = sti.下單數,
                            基礎貨幣 = this.基礎貨幣,
                            幣別 = this.交易貨幣,
                            數量 = tokenVol,
                            價格 = decimal.Parse(qe.price),
                            成交價 = decimal.Parse(qe.price),
                            成交方式 = "taker",   //maker,taker
                            狀態 = "New",
                        };
                        StgBase.AddStgInfo(sti, $"listTrade.Add: {record.時間} {record.動作}, {record.數量} => {record.價格}");
                        listTrade.Add(record);
                        if (GetStrategyId(stgType) == StgType.BIG)
                        {
                            Util.AppendString(
                                Util.MakePath("Data", 模式, 交易貨幣, StgBase.nameofStg[stgType]) + Util.FileExtTradingData,
                                Util.SerializeObject(record));
                        }
                    }
                }
                break;
        }
    }
    //回補現貨
    public virtual async Task DoSquare(StgItemBase sti, QuoteEntry qe, string msg)
    {
        // BN sends a Square position and other modes send a buy.
        switch (this.模式)
        {
            case "BN":
                await DoTrade(sti, this.交易貨幣, Position.Square, qe, $"停止交易 {msg} 圓回：{qe.time}, {qe.price}");
                break;
            case "TW":
            default:
                await DoTrade(sti, this.交易貨幣, Position.Long, qe, $"停止交易 {msg} 圓回：{qe.time}, {qe.price}");
                break;
        }
        lock (listTrade)
        {
            if (listTrade.Count > 0)
            {
                //回補下單
                Util.AddMessage("圓回 ... {0}", this.總口數);
                // Books a square only if something has already been booked and both 總口數 and the
                // item's 下單數 are positive; it credits the full 總口數 times the price, not just this
                // item's share.
                if (this.總口數 > 0 && sti.下單數>0)
                {
                    //update current cash position
                    現金部位 += this.總口數 * decimal.Parse(qe.price);
                    var record = new ClsTradeRecord()
                    {
                        編號 = sti.編號,
                        模式 = 模式,
                        子策略 = sti.部位,
                        時間 = qe.time,
                        動作 = StgBase.ActionSquare,
                        口數 = sti.下單數,
                        基礎貨幣 = this.基礎貨幣,
                        幣別 = this.交易貨幣,
                        數量 = this.總口數,
                        價格 = decimal.Parse(qe.price),
                        成交價 = decimal.Parse(qe.price),
                        成交方式 = "taker",   //maker,taker
                        狀態 = "New",
                    };
                    StgBase.AddStgInfo(sti, $"listTrade.Add: {record.時間} {record.動作}, {record.數量} => {record.價格}");
                    listTrade.Add(record);
                    if (GetStrategyId(stgType) == StgType.BIG)
                    {
                        Util.AppendString(
                            Util.MakePath("Data", 模式, 交易貨幣, StgBase.nameofStg[stgType]) + Util.FileExtTradingData,
                            Util.SerializeObject(record));
                    }
                }
            }
        }
    }
    //數量計算
    protected decimal 計算口數(decimal price)
    {
        decimal v = 0;
        // In 槓桿 mode the capacity is u2(資金淨值) times 槓桿倍數, and the result is the BTC unit capped by
        // the room left after the current 總口數. 固定口數 is capped by the BTC unit, 單口 returns the
        // unit, and any other mode gives 0.
        switch (部位管理)
        {
            case enum部位管理.槓桿:
                decimal p = u2(資金淨值) * 槓桿倍數;
                t(Math.Abs(總口數) < p, $"Before enter sti.下單數 = {setting.unitSize.BTC}");
                v = Math.Min(setting.unitSize.BTC, u2(p - Math.Abs(總口數)));
                t(Math.Abs(總口數) < u2(p), $"Before exit sti.下單數 = {setting.unitSize.BTC}");
                return v;
            case enum部位管理.固定口數:
                return Math.Min(固定口數, setting.unitSize.BTC);
            case enum部位管理.單口:
                return setting.unitSize.BTC;
        }
        return 0;
    }

    //未實現損益
    public void 更新資金淨值(decimal value = 0)
    {
        if (this.模式 == "BN")
        {
            // In BN a non-zero value becomes the new equity, and 0 keeps the old one.
            if (value != 0) 資金淨值 = value;
        }
        else
        {
            // Equity is cash alone when there are no items or when the support value in Util for
            // the first item's coin is 0; otherwise the marked value of 總口數 is added.
            var sign = listStgItem.Count == 0 ? 0 : listStgItem[0].幣別 == enum貨幣2.ETHUSDT ? Util.LastEthSupport : Util.LastBtcSupport;
            資金淨值 = (sign == 0) ? 現金部位 : 現金部位 + u2(m2(目前報價) * 總口數);
        }
    }

    //多空轉換
    public virtual async Task DoChangePosition(StgItemBase sti, QuoteEntry qe, enum貨幣2 tokenFrom, enum貨幣2 tokenTo)
    {
        // BN sells the source coin unless it is USDTBUSD, then buys the target coin. Other modes
        // send a sell and then a buy, both in 交易貨幣.
        switch (this.模式)
        {
            case "BN":
                //v.1.1.9-7
                if (tokenFrom != enum貨幣2.USDTBUSD)
                    await DoTrade(sti, tokenFrom.ToString(), Position.Short, qe, $"ClsStrategy::DoChangePosition() 策略執行 轉換 {tokenFrom} 作空：{qe.time}, {qe.price}");
                //v.1.1.9-7
                await DoTrade(sti, tokenTo.ToString(), Position.Long, qe, $"ClsStrategy::DoChangePosition() 策略執行 轉換 {tokenTo} 作多：{qe.time}, {qe.price}");
                break;
            case "TW":
            default:
                await DoTrade(sti, this.交易貨幣, Position.Short, qe, $"策略執行 轉換 {tokenFrom} 作空：{qe.time}, {qe.price}");
                await DoTrade(sti, this.交易貨幣, Position.Long, qe, $"策略執行 轉換 {tokenTo} 作多：{qe.time}, {qe.price}");
                break;
        }
    }

    //載入歷史交易資料
    public void LoadDocument(DocumentSnapshot doc)
    {
        ClsUtil.LoadDocumentObject(this, doc.ConvertTo<Dictionary<string, object>>());
    }

    public async Task StoreTime()
    {
        await Task.CompletedTask;
    }

    //存相關資料
    public async Task StoreItemsAndTrades()
    {
        await Task.CompletedTask;
    }

    public void AddRequiredTick(int ts)
    {
        // Keeps only the minimum, so ticks 60, 15 and 30 leave [15].
        if (requiredTicks.Count == 0) requiredTicks.Add(ts);
        else requiredTicks[0] = Math.Min(requiredTicks[0], ts);
    }

    /// <summary>
    /// ExecQuote calls this in BN mode after adding the new item; the default does nothing.
    /// </summary>
    public virtual void DoQuote(QuoteEntry qe)
    {
    }

    public static void AddStgInfo(StgItemBase sti, string msg)
    {
        var 狀態名 = new string[] { "宣告", "多", "空", "停止", "策略" };
        var 部位名 = new string[] { "標準", "致勝", "探底", "摸頂", "大小" };
        // A null item uses index 0 for both arrays; a 部位 or 狀態 outside 0 to 4 makes the array
        // index throw.
        int 部位序 = sti is not null ? sti.部位 : 0;
        int 狀態序 = sti is not null ? (int)sti.狀態 : 0;
        AddInfo($"[{部位名[部位序]}-{狀態名[狀態序]}] {msg}");
    }

    /// <summary>
    /// DoTrade uses this to choose between limit and market orders; the default follows
    /// Global.limitOrderEnabled.
    /// </summary>
    public virtual bool IsLimitEnabled() => Global.limitOrderEnabled;
    public virtual void ApplyOrderUpdate(long orderId, string state, decimal price, decimal partial_filled)
    {
        lock (listStgItem)
        {
            // Takes the first item with a matching orderId while holding the listStgItem lock; if
            // nothing matches, nothing happens.
            StgItemBase sti = listStgItem.Find(v => v.orderId == orderId);
            if (sti is not null)
            {
                switch (state.ToLower())
                {
                    case "new":  //not used ...
                        AddStgInfo(sti, string.Format("{0} 新訂單: 編號 {1}", Util.GetDateTimeString(), orderId));
                        break;
                    case "partiallyfilled":
                        AddStgInfo(sti, string.Format("{0} 部分成交: 編號 {1}", Util.GetDateTimeString(), orderId));
                        break;
                    case "filled":
                        // A filled report with less than 下單數 is treated as partial, and the amount
                        // is stored in filled.
                        if (sti.下單數 > partial_filled)  //partial filled
                        {
                            AddStgInfo(sti, string.Format("{0} 部分成交: 編號 {1}", Util.GetDateTimeString(), sti.orderId));
                            sti.filled = partial_filled;
                        }
                        else AddStgInfo(sti, string.Format("{0} 全部成交: 編號 {1}, 數量 {2}, 價格 {3}", Util.GetDateTimeString(), orderId, partial_filled, price));
                        break;
                    case "canceled":  //not used ...
                        AddStgInfo(sti, string.Format("{0} 取消成交: 編號 {1}", Util.GetDateTimeString(), orderId));
                        // Clearing orderId stops later reports for this order from matching the
                        // item.
                        sti.orderId = 0;
                        break;
                    case "rejected":
                        AddStgInfo(sti, string.Format("{0} 訂單廢棄: 編號 {1}", Util.GetDateTimeString(), orderId));
                        sti.orderId = 0;
                        break;
                    default:
                        AddStgInfo(sti, string.Format("{0} ??? 不明狀態: 編號 {1}", Util.GetDateTimeString(), orderId));
                        break;
                };
            };
        }
    }
}
