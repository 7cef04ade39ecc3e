/*
 * Runs one strategy end to end and feeds it market data. Work resolves the class Stg plus the
 * given name and loads the setting, account and strategy documents from Firestore. It then builds
 * and starts the strategy, subscribes OnQuote to trade ticks and the strategy to order updates,
 * and waits until the strategy reports its end. OnQuote copies each tick into the strategy's price
 * slots and the BTC and ETH globals before handing it to ExecQuote. ReadMinutes fetches one-minute
 * candles that the two quote readers turn into daily entries.
 */
using Binance.Net.Enums;
using Binance.Net.Objects.Models.Spot;
using Google.Cloud.Firestore;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using galrozaOneLib;
using static calbeTia.Global;
using static calbeTia.StgBase;

namespace calbeTia;

public static class Service
{
    //runs the strategy args[0] (BDS, MA, RandBS, SMS, Base) until its 結束時間
    public static async Task<int> Work(string[] args)
    {
        Log = LogManager.GetLogger(typeof(Service));
        var name = args.Length > 0 ? args[0] : "";
        var type = Type.GetType($"calbeTia.Stg{name}");
        // The name must match both a class and a StgType member. An empty argument fails the enum
        // parse and returns exit code 1.
        if (type == null || !Enum.TryParse<StgType>(name, out var stgType))
        {
            Error("unknown strategy '{0}', give one of BDS, MA, RandBS, SMS, Base", name);
            return 1;
        }
        var docs = new List<DocumentSnapshot>();
        // docs keeps the order setting, account, strategy, and any missing document stops the run
        // before anything is loaded.
        foreach (var (collection, id) in new[] { ("setting", agentId), ("account", agentId), ("strategy", name) })
        {
            var doc = await firestore.GetDocument(collection, id);
            if (!doc.Exists)
            {
                Error("document {0}/{1} not found", collection, id);
                return 1;
            }
            docs.Add(doc);
        }
        setting.LoadDocument(docs[0]);
        ClsUtil.LoadDocumentObject(account, docs[1].ConvertTo<Dictionary<string, object>>());
        workStrategy = (StgBase)Activator.CreateInstance(type);
        workStrategy.stgType = (int)stgType;
        workStrategy.LoadDocument(docs[2]);
        workStrategy.Start();
        var values = docs[2].ConvertTo<Dictionary<string, object>>();
        // After Start, the strategy document's fields are also copied onto every item in
        // listStgItem.
        foreach (var sti in workStrategy.listStgItem)
            ClsUtil.LoadDocumentObject(sti, values);

        // Empty symbols are dropped, and .Wait() keeps each tick's handler running until ExecQuote
        // finishes.
        await BsConnector.Socket.SpotStreams.SubscribeToTradeUpdatesAsync(quoteSymbols.Where(s => s != ""), e => OnQuote(e.Data.Symbol, e.Data.Price, e.Data.TradeTime).Wait());
        await BsConnector.Socket.SpotStreams.SubscribeToOrderUpdatesAsync(e => workStrategy.ApplyOrderUpdate(e.Data.Id, e.Data.Status, e.Data.Price, e.Data.QuantityFilled));
        systemReady = true;
        Util.AddMessage("Stg{0} started: 模式 {1}, {2} items, 結束時間 {3}", workStrategy.策略, workStrategy.模式, workStrategy.listStgItem.Count, workStrategy.結束時間);
        while (!workStrategy.IsEndStop()) await Task.Delay(1000);
        Util.AddMessage("Stg{0} ended at 結束時間 {1}", workStrategy.策略, workStrategy.結束時間);
        return 0;
    }

    public static async Task OnQuote(string symbol, decimal price, DateTime time)
    {
        var stg = workStrategy;
        // A symbol that parses as enum貨幣2 stores its price at that member's index; other symbols
        // skip this step.
        if (Enum.TryParse<enum貨幣2>(symbol, out var c)) stg.LatestQuotePrice[(int)c] = price;
        if (symbol == "BTCUSDT") Util.LastBtcSupport = price;
        if (symbol == "ETHUSDT") Util.LastEthSupport = price;
        // E.g. 交易貨幣 ETH makes every ETHUSDT tick the strategy's current quote.
        if (symbol == $"{stg.交易貨幣}USDT") stg.目前報價 = price;
        await stg.ExecQuote(new QuoteEntry { timestamp = time, symbol = symbol, price = price.ToString() });
    }

    //one quote a day for the last `days` days at hh:mm: the close of that minute
    public static async Task<List<QuoteEntry>> ReadQuotePrice(string coin, int hm, int days)
        => (await ReadMinutes(coin, hm, days)).Select(k => new QuoteEntry { timestamp = k.OpenTime, symbol = $"{coin}USDT", price = k.ClosePrice.ToString() }).ToList();

    //one quote a day: the mid of that minute's high and low, price2 their spread
    public static async Task<List<QuoteEntry>> ReadQuoteDepth(string coin, int hm, int days)
        => (await ReadMinutes(coin, hm, days)).Select(k => new QuoteEntry { timestamp = k.OpenTime, symbol = $"{coin}USDT", price = ((k.HighPrice + k.LowPrice) / 2).ToString(), price2 = k.HighPrice - k.LowPrice }).ToList();

    static async Task<List<BinanceKline>> ReadMinutes(string coin, int hm, int days)
    {
        var list = new List<BinanceKline>();
        for (int d = days - 1; d >= 0; d--)
        {
            // hm is hhmm, so 930 gives 09:30 local time. days 3 walks d through 2, 1 and 0, oldest
            // first up to today.
            var at = DateTime.Now.Date.AddDays(-d).AddHours(hm / 100).AddMinutes(hm % 100);
            // Giving the same start and end minute with limit 1 asks for that one candle. Failed
            // days are skipped, so the list can be shorter than days.
            var r = await client_Spot.SpotApi.ExchangeData.GetKlinesAsync($"{coin}USDT", KlineInterval.OneMinute, at, at, 1);
            if (r.Success) list.AddRange(r.Data);
        }
        return list;
    }
}
