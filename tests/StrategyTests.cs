/*
 * Covers the strategy types RandBS, MA, SMS and BDS. Each test starts one from its seed document
 * with overrides, sends quotes, some at fixed times, and checks 狀態, written rows and log lines.
 * One MA test instead runs the program as a child process under faketime.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace calbeTia.Tests;

public class StrategyTests
{
    [Fact]
    public async Task RandBS_at_100_enters_long_its_order_fills_and_its_row_is_written()
    {
        Run.Ticks(Run.Days);
        // Rows are counted before the run, since calbeTia.db persists between tests.
        var rows = Run.Rows();
        var stg = await Run.Start("RandBS", new { 進場機率 = 100 });
        var sti = stg.listStgItem[0];
        await Run.Quote("BTCUSDT", 60000);
        Assert.Equal(enum狀態.作多, sti.狀態);
        Assert.Equal(rows + 1, Run.Rows());
        Assert.True(Run.Logged("BTCUSDT|做多"));
        Assert.NotEqual(0, sti.orderId);
        Assert.Equal(StgBase.ActionBuy, Assert.Single(stg.listTrade).動作);
        // The fill log arrives later, from the queued order update, hence the wait.
        await Run.Until(() => Run.Logged($"全部成交: 編號 {sti.orderId},"));
    }

    [Fact]
    public async Task RandBS_item_with_啟動_false_stops_and_places_nothing()
    {
        Run.Ticks(Run.Days);
        var stg = await Run.Start("RandBS", new { 啟動 = false, 進場機率 = 100 });
        await Run.Quote("BTCUSDT", 60000);
        Assert.Equal(enum狀態.停止, stg.listStgItem[0].狀態);
        Assert.False(Run.Logged("委託交易"));
    }

    [Fact]
    public void MA_on_a_Monday_computes_the_averages_and_enters_at_進場時間()
    {
        Run.Strategy("MA", new { 進場時間 = 1000, 結束時間 = 1001 });
        // faketime starts the child's clock 50 seconds into 10:00, the 進場時間 minute, and 結束時間 1001
        // ends the run ten seconds later. The working folder holds the child's calbeTia.db, and
        // the child inherits FIRESTORE_DATA.
        var start = new ProcessStartInfo("faketime", $"-f \"@2026-12-07 10:00:50\" dotnet {Path.Combine(AppContext.BaseDirectory, "calbeTia.dll")} MA")
        {
            RedirectStandardOutput = true,
            WorkingDirectory = Run.Folder,
        };
        start.Environment["MARKET_FILE"] = Run.Ticks(Run.Days);
        using var p = Process.Start(start);
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        Assert.Contains("ETHBTC|多進", output);
    }

    [Fact]
    public async Task MA_enters_short_on_the_ETHBTC_quote_over_its_top_when_殖利率_is_negative_even_without_an_ETH_market_price()
    {
        // Without ETHUSDT ticks there is no ETH market price.
        Run.Ticks(Run.Days.Where(t => !t.Contains("ETHUSDT")));
        var rows = Run.Rows();
        var stg = await Run.Start("MA", new { });
        var sti = stg.listStgItem[0];
        // Set after the start and before any quote.
        sti.殖利率 = -1;
        sti.protect = true;
        await Run.Quote("ETHBTC", 0.02M);
        Assert.Equal(enum狀態.空手, sti.狀態);
        await Run.Quote("ETHBTC", 0.05M);
        Assert.Equal(enum狀態.作空, sti.狀態);
        Assert.Equal(rows + 1, Run.Rows());
    }

    [Theory]
    [InlineData(62000, 3000, enum狀態.作多)]
    [InlineData(58000, 3200, enum狀態.作空)]
    [InlineData(58000, 3000, enum狀態.空手)]
    public async Task SMS_on_a_BTC_quote_enters_the_side_the_momenta_of_BTC_and_ETH_give(int btc4DaysAgo, int eth4DaysAgo, enum狀態 side)
    {
        // Each coin gets two ticks, four days and one day ago. In case one, BTC falls from 62000
        // to 60000 while ETH rises from 3000 to 3100, and a long is expected. Case two reverses
        // both moves and expects a short, and in case three both coins rise and the item stays
        // flat.
        Run.Ticks(new[] { $"{-4 * 86400},BTCUSDT,{btc4DaysAgo}", $"{-4 * 86400},ETHUSDT,{eth4DaysAgo}", "-86400,BTCUSDT,60000", "-86400,ETHUSDT,3100" });
        var stg = await Run.Start("SMS", new { 動能天數 = 2, coin = "BTC" });
        await Run.Quote("BTCUSDT", 60000);
        Assert.Equal(side, stg.listStgItem[0].狀態);
    }

    /// <summary>
    /// A fixed time puts the BDS quotes in known minutes.
    /// </summary>
    static readonly DateTime noon = DateTime.Today.AddHours(12);

    [Fact]
    public async Task BDS_goes_long_over_its_line_stops_out_and_waits_for_the_next_line_after_最多停損次數()
    {
        Run.Ticks(Run.Days);
        var stg = await Run.Start("BDS", new { 空進場 = "0", 最多停損次數 = 1 });
        var sti = (StgItemBDS)stg.listStgItem[0];
        await Run.Quote("BTCUSDT", 60000, noon);
        Assert.Equal(60000, sti.基準價);
        // 30 above the 基準價 of 60000 enters long; 59960 stops out.
        await Run.Quote("BTCUSDT", 60030, noon.AddSeconds(1));
        Assert.Equal(enum狀態.作多, sti.狀態);
        await Run.Quote("BTCUSDT", 59960, noon.AddSeconds(2));
        Assert.Equal(enum狀態.空手, sti.狀態);
        Assert.True(Run.Logged("BTCUSDT|停損出場|59960"));
        // One stop-out is the limit, so the same line gives no entry until the next minute's 60000
        // sets a new one.
        await Run.Quote("BTCUSDT", 60030, noon.AddSeconds(3));
        Assert.Equal(enum狀態.空手, sti.狀態);
        await Run.Quote("BTCUSDT", 60000, noon.AddMinutes(1));
        await Run.Quote("BTCUSDT", 60030, noon.AddMinutes(1).AddSeconds(1));
        Assert.Equal(enum狀態.作多, sti.狀態);
    }

    [Fact]
    public async Task BDS_leaves_on_the_trailing_pull_back_and_its_order_update_reaches_the_item()
    {
        Run.Ticks(Run.Days);
        var stg = await Run.Start("BDS", new { });
        var sti = (StgItemBDS)stg.listStgItem[0];
        await Run.Quote("BTCUSDT", 60000, noon);
        await Run.Quote("BTCUSDT", 60030, noon.AddSeconds(1));
        await Run.Until(() => Run.Logged($"訂單 {sti.orderId}: Filled"));
        await Run.Quote("BTCUSDT", 60160, noon.AddSeconds(2));
        Assert.Equal(enum狀態.作多, sti.狀態);
        // 60160 is the peak, and the fall to 60090, 70 below it, exits.
        await Run.Quote("BTCUSDT", 60090, noon.AddSeconds(3));
        Assert.Equal(enum狀態.空手, sti.狀態);
        Assert.True(Run.Logged("BTCUSDT|移停出場|60090"));
    }
}
