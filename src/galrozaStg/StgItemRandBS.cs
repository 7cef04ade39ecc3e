/*
 * Item type for StgRandBS that adds nothing to StgItemBase.
 */
using Binance.Net.Enums;
using Newtonsoft.Json;

namespace calbeTia
{
    public class StgItemRandBS : StgItemBase
    {
    }
}
