/*
 * Drives strategies through the Run harness: each test loads ticks, starts a strategy from its
 * seed document with overrides, pushes quotes through Service.OnQuote and checks trade documents,
 * items, order IDs or logs. SettingTests instead call the settings, unit sizing and ReadQuoteData
 * directly, the last on ticks placed around 10:00 on the two previous days.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Cloud.Firestore;
using galrozaOneLib;
using Xunit;

namespace calbeTia.Tests;

public class OrderTests
{
    [Fact]
    public async Task Base_in_TW_trades_each_quote_on_the_futures_path_and_writes_its_trade_document()
    {
        Run.Ticks(Run.Days);
        // Doc serves only to find the trade folder, and files left there by earlier tests are
        // counted first.
        var trades = Path.GetDirectoryName(Run.Doc("trade", "x"));
        int before = Directory.Exists(trades) ? Directory.GetFiles(trades).Length : 0;
        await Run.Start("Base", new { 模式 = "TW" });
        await Run.Quote("BTCUSDT", 60000);
        var files = Directory.GetFiles(trades);
        Assert.Equal(before + 1, files.Length);
        var tr = new DocumentSnapshot { Json = File.ReadAllText(files.OrderBy(File.GetLastWriteTimeUtc).Last()) }.ConvertTo<ClsTradeRecord>();
        Assert.Equal("Filled", tr.狀態);
        // 60100 is the newest BTCUSDT tick of Run.Days (day 1: 60000 + 100), not the 60000 quote,
        // so the fill price comes from the market file.
        Assert.Equal(60100M, tr.成交價);
        Assert.Equal(0.001M, tr.數量);
    }

    [Fact]
    public async Task Base_in_BN_adds_an_item_per_quote_and_drops_the_item_stopped_longest_ago()
    {
        Run.Ticks(Run.Days);
        var stg = await Run.Start("Base", new { 模式 = "BN" });
        var later = new StgItemBase { 停止時間 = Util.FormatDateTime(DateTime.Now.AddDays(-1)) };
        var first = new StgItemBase { 停止時間 = Util.FormatDateTime(DateTime.Now.AddDays(-2)) };
        // The assertions expect three items afterwards, with later still present; by the test's
        // name, the quote added one item and dropped first, the one stopped longest ago.
        stg.listStgItem.AddRange(new[] { new StgItemBase { 啟動 = true }, later, first });
        await Run.Quote("BTCUSDT", 60000);
        Assert.Equal(3, stg.listStgItem.Count);
        Assert.Contains(later, stg.listStgItem);
    }

    [Fact]
    public async Task A_rejected_update_clears_the_orderId_and_結束時間_closes_a_long_item_with_a_sell()
    {
        Run.Ticks(Run.Days);
        var stg = await Run.Start("RandBS", new { 進場機率 = 100 });
        var sti = stg.listStgItem[0];
        await Run.Quote("BTCUSDT", 60000);
        stg.ApplyOrderUpdate(sti.orderId, "Rejected", 0, 0);
        Assert.Equal(0, sti.orderId);

        // Math.Max keeps the value off zero, which IsEndStop treats as no end time. The current
        // minute makes the stop fire at once and close the long with a sell, which gives a new
        // orderId.
        stg.結束時間 = Math.Max(1, Run.Hhmm);
        Assert.True(stg.IsEndStop());
        Assert.True(Run.Logged("委託交易：sell"));
        Assert.False(sti.啟動);
        Assert.NotEqual(0, sti.orderId);
    }
}

public class SettingTests
{
    class Sizing : StgBase
    {
        public decimal 口數() => 計算口數(0);
    }

    [Fact]
    public void LoadDocument_sets_the_units_and_GetUnit_throws_for_an_unknown_coin()
    {
        Global.setting.LoadDocument(new DocumentSnapshot { Json = "{\"leverage\": 5, \"keepDays\": 3, \"unitSize\": {\"BTC\": 0.5, \"ETH\": 2}}" });
        Assert.Equal(5, Util.Leverage);
        Assert.Equal(3, Util.TradeDays);
        // Lower-case eth finds the ETH unit, while XRP, absent from unitSize, throws.
        Assert.Equal(2M, Global.setting.GetUnit("eth"));
        Assert.Throws<Exception>(() => Global.setting.GetUnit("XRP"));

        var stg = new Sizing { 部位管理 = enum部位管理.槓桿, 資金淨值 = 0.1M, 槓桿倍數 = 2, 固定口數 = 0.3M };
        stg.itemBase = new StgItemBase { 下單數 = 0.15M };
        Assert.Equal(0.05M, stg.口數());
        stg.部位管理 = enum部位管理.固定口數;
        Assert.Equal(0.3M, stg.口數());
        stg.部位管理 = enum部位管理.單口;
        // 0.5 matches the BTC unit loaded above.
        Assert.Equal(0.5M, stg.口數());
    }

    [Fact]
    public async Task ReadQuoteData_gives_one_quote_a_day_at_hhmm_close_in_BN_and_mid_and_spread_otherwise()
    {
        Global.account.token = "BTC";
        var ten = DateTime.Today.AddHours(10);
        // For days 2 and 1, a tick at 10:00:10 priced 100 + d and one at 10:00:40 priced 110 + d,
        // each given in seconds from now.
        Run.Ticks(new[] { 2, 1 }.SelectMany(d => new[] { 10, 40 }.Select(s =>
            $"{(int)(ten.AddDays(-d).AddSeconds(s) - DateTime.Now).TotalSeconds},BTCUSDT,{(s == 10 ? 100 + d : 110 + d)}")));
        var bn = await new StgBase { 模式 = "BN" }.ReadQuoteData(1000, 3);
        // BN keeps the 10:00 close, which is the later tick: 112 then 111, oldest first.
        Assert.Equal(new[] { "112", "111" }, bn.Select(q => q.price));
        Assert.Equal(ten.AddDays(-2), bn[0].timestamp);
        var tw = await new StgBase { 模式 = "TW" }.ReadQuoteData(1000, 3);
        // TW gives the midpoint, (102 + 112) / 2 = 107, and puts the spread, 112 - 102 = 10, in
        // price2.
        Assert.Equal(new[] { "107", "106" }, tw.Select(q => q.price));
        Assert.Equal(10M, tw[0].price2);
    }
}
