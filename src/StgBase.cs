/*
 * Holds the exchange clients and time helpers that every strategy shares, and the base item whose
 * state changes become orders. A static Binance socket carries quotes and order updates. The
 * Binance spot and FTX REST clients are static, and their calls here are waited on with .Result.
 * Items attach to a strategy through itemBase and live in listStgItem, and Apply狀態 turns each move
 * between states into closing and opening orders. Times are hhmm integers: IsApply gates trading,
 * IsEndStop stops started items once 結束時間 passes, and threadingQuote sends one quote a day per
 * item to ExecQuote, while SqlCmd writes to a local SQLite table.
 */
using Binance.Net.Clients;
using Binance.Net.Enums;
using FTX.Net.Clients;
using log4net;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using galrozaOneLib;
using galrozaOne.Ex;
using static calbeTia.Global;

namespace calbeTia;

//the Binance socket connection: quotes and order updates
public static class BsConnector
{
    public static readonly BinanceSocketClient Socket = new BinanceSocketClient();

    public static void ClearSubscriptions() => Socket.UnsubscribeAllAsync().Wait();
    public static void SetAutoReconnect(bool on) => Socket.AutoReconnect = on;
}

public partial class StgBase
{
    public const string SQLTBNAME = "stg_trade";
    public const decimal UNIT_SIZE = 1;
    public const string nameofStop = "停止";
    public const string ActionBuy = "buy";
    public const string ActionSell = "sell";
    public const string ActionSquare = "square";
    public static readonly string[] nameofStg = Enum.GetNames<StgType>();
    public static readonly int[] requiredPosition = new int[nameofStg.Length];
    public static readonly BinanceClient client_Spot = new BinanceClient();
    public static readonly FTXClient clientFTX = new FTXClient();
    public static readonly string t操作號碼 = DateTime.Now.ToString("yyyyMMddHHmmss");
    public static int operation_N = 1;

    [Browsable(false), JsonIgnore]
    public int stgType { get; set; }
    [Browsable(false), JsonIgnore]
    public int tNextTime { get; set; }
    [Browsable(false)]
    public int t出場濾網 { get; set; }
    [JsonIgnore]
    public ILog _log => Global.Log;
    //how long a stopped item is kept, in minutes * 1000
    [JsonIgnore]
    public double[] keepTime => new double[] { setting.keepDays * 24 * 60 * 1000.0 };
    int endStopped;
    StgItemBase _itemBase;

    public StgBase()
    {
        LatestQuotePrice = new decimal[Enum.GetValues<enum貨幣2>().Length];
    }

    //the strategy's item: linked to it and kept in listStgItem
    [Browsable(false), JsonIgnore]
    public StgItemBase itemBase
    {
        get => _itemBase;
        set
        {
            // Each assignment appends to listStgItem, so a second assignment leaves the first item
            // in the list as well.
            _itemBase = value;
            value.xStg = this;
            listStgItem.Add(value);
        }
    }

    public string 令牌名稱 => 交易貨幣;
    //close of the last daily kline of 交易貨幣USDT
    [JsonIgnore]
    public decimal klines_P4 => client_Spot.SpotApi.ExchangeData.GetKlinesAsync($"{交易貨幣}USDT", KlineInterval.OneDay, null, null, 1).Result.Data.LastOrDefault()?.ClosePrice ?? 0;
    //average daily close of BTCUSDT over Util.TradeDays days
    [JsonIgnore]
    public decimal 均線BTC
    {
        get
        {
            // Blocks on the REST call on every read and covers midnight Util.TradeDays days ago up
            // to now. Closes of 100, 110 and 120 give 110, and no klines give 0.
            var k = client_Spot.SpotApi.ExchangeData.GetKlinesAsync("BTCUSDT", KlineInterval.OneDay, DateTime.Now.Date.AddDays(-Util.TradeDays), DateTime.Now, 1000).Result.Data;
            return k.Any() ? k.Average(c => c.ClosePrice) : 0;
        }
    }

    public static StgType GetStrategyId(int id) => (StgType)id;
    /// <summary>
    /// Math.Round rounds midpoints to the even digit by default, so m2(1.005) is 1.00 and
    /// u2(0.12345) is 0.1234.
    /// </summary>
    public static decimal u2(decimal v) => Math.Round(v, 4);
    public static decimal m2(decimal v) => Math.Round(v, 2);
    public void t(bool ok, string msg)
    {
        if (!ok) _log.Debug($"TRACE: {msg}");
    }

    /// <summary>
    /// Example: 09:05 becomes 905, the form 開始時間 and 結束時間 use, so times compare as plain integers.
    /// </summary>
    static int hhmm(DateTime dt) => dt.Hour * 100 + dt.Minute;
    public bool IsApply()
    {
        int now = hhmm(DateTime.Now);
        // The start is inclusive, the end exclusive, and zero lifts either bound: with 900 and
        // 1530, 09:00 applies and 15:30 does not.
        return (開始時間 == 0 || now >= 開始時間) && (結束時間 == 0 || now < 結束時間);
    }
    //true once the clock passes 結束時間; the first time it stops every started item
    public bool IsEndStop()
    {
        if (結束時間 == 0 || hhmm(DateTime.Now) < 結束時間) return false;
        // Only the caller that swaps the flag from 0 runs the stops, even across threads, and
        // later calls just return true. The started items are copied first, and each stop is
        // waited on in turn.
        if (Interlocked.Exchange(ref endStopped, 1) == 0)
        {
            foreach (var sti in listStgItem.Where(v => v.啟動).ToList())
                StopStgItem(sti, DateTime.Now).Wait();
        }
        return true;
    }

    //once a day at hm: quote each item's symbol at its current price
    public void threadingQuote(int hm)
    {
        new Thread(() =>
        {
            // done keeps the date of the last run, so the quote fires once within the matching
            // minute; if systemReady stays false for that whole minute, the day is skipped.
            var done = DateTime.MinValue;
            while (true)
            {
                var now = DateTime.Now;
                if (systemReady && hhmm(now) == hm && done != now.Date)
                {
                    done = now.Date;
                    try
                    {
                        // Failed prices are logged and exceptions are caught inside the loop, so
                        // the thread keeps polling every second.
                        foreach (var sti in listStgItem.ToList())
                        {
                            var r = client_Spot.SpotApi.ExchangeData.GetPriceAsync(sti.trading).Result;
                            if (r.Success) ExecQuote(new QuoteEntry { timestamp = now, symbol = sti.trading, price = r.Data.Price.ToString() }).Wait();
                            else Error("threadingQuote({0}): {1}", sti.trading, r.Error);
                        }
                    }
                    catch (Exception ex) { Error("threadingQuote: {0}", ex.ToStringWithType()); }
                }
                Thread.Sleep(1000);
            }
        }) { IsBackground = true }.Start();
    }

    //runs sql on calbeTia.db, SQLTBNAME is created when missing
    public static void SqlCmd(string sql)
    {
        using var con = new SqliteConnection("Data Source=calbeTia.db");
        con.Open();
        using var cmd = con.CreateCommand();
        // Each call opens its own connection to calbeTia.db in the working directory and first
        // creates the table, with untyped columns c1 to c38, if it is missing; an empty sql
        // therefore only makes sure the table exists.
        cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {SQLTBNAME} ({string.Join(",", Enumerable.Range(1, 38).Select(i => $"c{i}"))});{sql}";
        cmd.ExecuteNonQuery();
    }
}

public partial class StgItemBase
{
    public enum貨幣 coin { get; set; }
    public enum貨幣2 basecoin { get; set; }
    public string trading => $"{coin}{basecoin}";
    public decimal 金額 { get; set; }
    public decimal amount1 { get; set; }
    public decimal amount2 { get; set; }
    public decimal amount3 { get; set; }
    public decimal right2Amount { get; set; }
    public decimal overprice { get; set; }
    public decimal right2Overval { get; set; }
    public decimal 殖利率 { get; set; }
    public bool protect { get; set; }
    public decimal 模式值 { get; set; }
    public decimal 詢價均價 { get; set; }
    public DateTime 什麼時候進場 { get; set; }
    public decimal 買市價買價 { get; set; }
    public decimal 買市價賣價 { get; set; }
    public ClsConnection con { get; set; } = new ClsConnection();
    [JsonIgnore]
    public StgItemBase signal => this;
    [JsonIgnore]
    public bool IsOn => 啟動;
    [JsonIgnore]
    public ClsNotice notice { get; } = new ClsNotice();
    [JsonIgnore]
    public List<StgItemBase> IList => xStg.listStgItem;

    //state change and its order at the strategy's 目前報價
    public async Task Apply狀態(enum狀態 s)
    {
        if (s == 狀態) return;
        var qe = new QuoteEntry { timestamp = DateTime.Now, symbol = trading, price = xStg.目前報價.ToString() };
        // A long is closed with a sell and a short with a buy, then the new side is opened, all at
        // one QuoteEntry priced at 目前報價, so 作多 to 作空 places two sells. 狀態 is set only after the
        // awaited orders, so an order that throws leaves the old state.
        if (狀態 == enum狀態.作多) await xStg.DoSellOrder(this, Position.Short, qe, $"{狀態}->{s}");
        else if (狀態 == enum狀態.作空) await xStg.DoBuyOrder(this, Position.Long, qe, $"{狀態}->{s}");
        if (s == enum狀態.作多) await xStg.DoBuyOrder(this, Position.Long, qe, $"{狀態}->{s}");
        else if (s == enum狀態.作空) await xStg.DoSellOrder(this, Position.Short, qe, $"{狀態}->{s}");
        狀態 = s;
    }

    //the market price of the item's coin
    public void Apply市價(decimal pBTC, decimal pETH)
    {
        // Any coin other than BTC takes the ETH price, and the buy and sell prices are set equal.
        買市價買價 = 買市價賣價 = coin == enum貨幣.BTC ? pBTC : pETH;
    }
    public void Apply市價() => Apply市價(Util.LastBtcSupport, Util.LastEthSupport);
}
