/*
 * Enumerations used by the strategies. Values follow declaration order from 0, which matters
 * because StgSMS casts a stored int into enum出場濾網; for example, 4 is 低於M日均價或N日低價.
 */
namespace calbeTia
{
    /// <summary>
    /// 動作盒子狀態
    /// </summary>
    public enum enum狀態
    {
        空手,
        作多,
        作空,
        停止,
        策略,
    }

    public enum enum部位管理
    {
        固定口數,
        槓桿,
        單口,
    }

	public enum enum貨幣
    {
        BTC = (0),
        ETH,
    }

	public enum enum貨幣2
    {
        BTC = (0),
        ETH,
		USDT,
		USDTBUSD,
		BTCUSDT,
		ETHUSDT,
	}

	public enum enum日周期
    {
        每天,
        星期一,
        星期二,
        星期三,
        星期四,
        星期五,
        星期六,
        星期日,
        每n分,
    }

    public enum enum出場濾網
    {
        無,
        低於M日均價,
        低於N日低價,
        低於M日均價且N日低價,
        低於M日均價或N日低價,
    }
}
