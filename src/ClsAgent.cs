/*
 * Prepares and places orders for the trade held in CurrenTrade. The build actions copy the
 * account's token and base coin onto it and set its quantity. The send action places it through
 * clientFTX and writes the fill, or a Rejected state, back onto that same object. SendOrderAsync
 * and SendMarketOrderAsync place spot orders through client_Spot, and ClsFirestore reads documents
 * and appends trade records.
 */
using Binance.Net.Enums;
using Google.Cloud.Firestore;
using System.Threading.Tasks;
using galrozaOneLib;
using static calbeTia.Global;
using static calbeTia.StgBase;

namespace calbeTia;

//places the orders: Binance spot ("BN") and the futures path
public class ClsAgent
{
    public ClsTradeRecord CurrenTrade { get; set; }

    //ACTION_BUILD_BTUS_ORDER: the current trade's coin and base coin from the account
    public async Task<string> SendTradeMessage(string action, ClsTradeRecord tr)
    {
        await Task.CompletedTask;
        // Any other action, or no current trade, returns a message and changes nothing.
        if (action != TeleMessage.ACTION_BUILD_BTUS_ORDER || CurrenTrade == null) return $"{action}: no trade to build";
        // Both values are checked before either is written, so a trade never gets only one of
        // them.
        if (string.IsNullOrEmpty(account.token) || string.IsNullOrEmpty(account.baseCoin)) return "account has no token or baseCoin";
        CurrenTrade.幣別 = account.token;
        CurrenTrade.基礎貨幣 = account.baseCoin;
        return "Success";
    }

    //ACTION_SEND_F_ORDER: places the current trade on the futures side and returns it filled
    public ClsTradeRecord SendTradeMessage(string action)
    {
        var tr = CurrenTrade;
        // Needs CurrenTrade set. .Result blocks until the exchange answers, and the symbol is
        // written as coin/base, e.g. BTC/USDT.
        var r = clientFTX.Spot.PlaceOrderAsync($"{tr.幣別}/{tr.基礎貨幣}", tr.動作, tr.數量, tr.價格).Result;
        if (!r.Success)
        {
            Util.AddMessage("{0}: {1}", action, r.Error);
            tr.狀態 = "Rejected";
            return tr;
        }
        tr.OrderId = r.Data.Id;
        tr.成交價 = r.Data.AverageFillPrice;
        tr.成交方式 = "taker";
        tr.狀態 = r.Data.Status;
        return tr;
    }

    //ACTION_GET_F_PRICE: the futures price into tr; ACTION_BUILD_F_ORDER: the current trade's quantity; null when fine
    public string SendTeleMessage(string action, ClsTradeRecord tr = null)
    {
        switch (action)
        {
            case TeleMessage.ACTION_GET_F_PRICE:
                // Only missing coin fields are taken from the account. tr must be given, since its
                // default null would throw here.
                tr.幣別 ??= account.token;
                tr.基礎貨幣 ??= account.baseCoin;
                var m = clientFTX.Spot.GetMarketAsync($"{tr.幣別}/{tr.基礎貨幣}").Result;
                if (!m.Success) return "ERROR";
                tr.價格 = m.Data.Last.Value;
                return null;
            case TeleMessage.ACTION_BUILD_F_ORDER:
                if (CurrenTrade == null) return "ERROR";
                // E.g. 3 口數 with unitSize 0.01 stores 0.03. A result of zero or less is still
                // stored but reported as ERROR.
                CurrenTrade.數量 = CurrenTrade.口數 * unitSize;
                return CurrenTrade.數量 > 0 ? null : "ERROR";
        }
        return "ERROR";
    }

    public Task<(long, string)> SendOrderAsync(Enum現貨交易對 pair, string side, decimal qty, decimal price)
        => PlaceOrder(pair, side, SpotOrderType.Limit, qty, price);

    public Task<(long, string)> SendMarketOrderAsync(Enum現貨交易對 pair, string side, decimal qty, decimal price)
        => PlaceOrder(pair, side, SpotOrderType.Market, qty, price);

    //(order id, "Success" or the error)
    static async Task<(long, string)> PlaceOrder(Enum現貨交易對 pair, string side, SpotOrderType type, decimal qty, decimal price)
    {
        // Any side other than ActionBuy is sent as a sell, and a failed call gives order id 0 with
        // the error.
        var r = await client_Spot.SpotApi.Trading.PlaceOrderAsync(pair.Symbol, side == ActionBuy ? OrderSide.Buy : OrderSide.Sell, type, qty, price);
        return r.Success ? (r.Data.Id, "Success") : (0, r.Error);
    }
}

//the Firestore documents of this agent
public class ClsFirestore
{
    /// <summary>
    /// Each access creates a new FirestoreDb for projectId.
    /// </summary>
    static FirestoreDb Db => FirestoreDb.Create(projectId);

    public Task<DocumentSnapshot> GetDocument(string collection, string id) => Db.Collection(collection).Document(id).GetSnapshotAsync();

    public Task SendTradeData(ClsTradeRecord record) => Db.Collection("trade").AddAsync(record);
}
