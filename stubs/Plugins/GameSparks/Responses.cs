// Replacement for the GameSparks SDK's response classes: typed views over the GSData the GameSparksServer stand-in answers.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class AccountDetailsResponse : GSTypedResponse
    {
        public AccountDetailsResponse(GSData data) : base(data) { }

        public GSData Currencies { get { return response.GetGSData("currencies"); } }
        public _Location Location { get { GSData location = response.GetGSData("location"); return location == null ? null : new _Location(location); } }
        public string UserId { get { return response.GetString("userId"); } }
        public GSData VirtualGoods { get { return response.GetGSData("virtualGoods"); } }

        public class _Location : GSTypedResponse
        {
            public _Location(GSData data) : base(data) { }

            public string Country { get { return response.GetString("country"); } }
        }
    }

    /// <summary>
    /// Only NewPlayer is read here; the GameSparks SDK's AuthenticationResponse also exposes other
    /// fields, such as AuthToken, DisplayName and UserId.
    /// </summary>
    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData data) : base(data) { }

        public bool? NewPlayer { get { return response.BaseData.ContainsKey("newPlayer") ? response.BaseData["newPlayer"] as bool? : null; } }
    }

    public class BuyVirtualGoodResponse : GSTypedResponse
    {
        public BuyVirtualGoodResponse(GSData data) : base(data) { }

        public List<_Boughtitem> BoughtItems
        {
            get
            {
                List<GSData> items = response.GetGSDataList("boughtItems");
                return items == null ? new List<_Boughtitem>() : items.ConvertAll(item => new _Boughtitem(item));
            }
        }
        public GSData CurrenciesAdded { get { return response.GetGSData("currenciesAdded"); } }
        public long? CurrencyConsumed { get { object consumed; return response.BaseData.TryGetValue("currencyConsumed", out consumed) && consumed != null ? (long?)System.Convert.ToInt64(consumed) : null; } }

        public class _Boughtitem : GSTypedResponse
        {
            public _Boughtitem(GSData data) : base(data) { }

            public string ShortCode { get { return response.GetString("shortCode"); } }
        }
    }

    public class GetDownloadableResponse : GSTypedResponse
    {
        public GetDownloadableResponse(GSData data) : base(data) { }

        public string Url { get { return response.GetString("url"); } }
    }

    public class GetPropertySetResponse : GSTypedResponse
    {
        public GetPropertySetResponse(GSData data) : base(data) { }

        public GSData PropertySet { get { return response.GetGSData("propertySet"); } }
    }

    public class ListVirtualGoodsResponse : GSTypedResponse
    {
        public ListVirtualGoodsResponse(GSData data) : base(data) { }

        public List<_VirtualGood> VirtualGoods
        {
            get
            {
                List<GSData> goods = response.GetGSDataList("virtualGoods");
                return goods == null ? new List<_VirtualGood>() : goods.ConvertAll(good => new _VirtualGood(good));
            }
        }

        public class _VirtualGood : GSTypedResponse
        {
            public _VirtualGood(GSData data) : base(data) { }

            public GSData CurrencyCosts { get { return response.GetGSData("currencyCosts") ?? new GSData(); } }
            public string GooglePlayProductId { get { return response.GetString("googlePlayProductId"); } }
            public string IosAppStoreProductId { get { return response.GetString("iosAppStoreProductId"); } }
            public string Name { get { return response.GetString("name"); } }
            public string ShortCode { get { return response.GetString("shortCode"); } }
            /// <summary>Comma-separated tags, e.g. "store,staff".</summary>
            public string Tags { get { return response.GetString("tags") ?? string.Empty; } }
            public string Type { get { return response.GetString("type"); } }
        }
    }

    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data) { }
    }
}
