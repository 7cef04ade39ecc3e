/*
 * Checks the exit codes of Service.Work and that a tick in the market file reaches a running
 * strategy as a quote.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CryptoExchange.Net;
using Xunit;

namespace calbeTia.Tests;

public class ServiceTests
{
    [Fact]
    public async Task Work_returns_0_once_結束時間_passed_and_1_for_an_unknown_name_or_a_missing_document()
    {
        Run.Ticks(Run.Days);
        // An end time at the current minute makes RandBS stop right after it starts, so Work
        // returns 0 with its item stopped.
        Run.Strategy("RandBS", new { 結束時間 = Math.Max(1, Run.Hhmm) });
        Assert.Equal(0, await Service.Work(new[] { "RandBS" }));
        Assert.False(Global.workStrategy.listStgItem[0].啟動);

        Assert.Equal(1, await Service.Work(new[] { "Nope" }));
        File.Delete(Run.Doc("strategy", "SMS"));
        Assert.Equal(1, await Service.Work(new[] { "SMS" }));
        Assert.True(Run.Logged("document strategy/SMS not found"));
    }

    [Fact]
    public async Task A_quote_on_the_stream_reaches_the_strategy_and_sets_its_prices()
    {
        Run.Ticks(Run.Days);
        var stg = await Run.Start("Base", new { 模式 = "BN" });
        // A tick one second ahead, sent without a Run.Quote call; Until waits for it to arrive.
        Run.Ticks(new[] { "1,BTCUSDT,60123" });
        await Run.Until(() => stg.listStgItem.Count == 1);
        Assert.Equal(60123M, stg.目前報價);
        Assert.Equal(60123M, stg.LatestQuotePrice[(int)enum貨幣2.BTCUSDT]);
    }
}
