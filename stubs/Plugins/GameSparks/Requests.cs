// Replacement for the GameSparks SDK's request classes; each Send goes to the in-process GameSparksServer stand-in and is answered on a later frame.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    /// <summary>
    /// A request of one server type. Send(callback) calls back with success and errors alike;
    /// Send(success, error) calls one of the two.
    /// </summary>
    public class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse
    {
        protected readonly GSRequestData request = new GSRequestData();

        protected GSTypedRequest(string requestClass)
        {
            request.BaseData["@class"] = requestClass;
        }

        public void Send(Action<TResponse> callback)
        {
            Send(callback, callback);
        }

        public void Send(Action<TResponse> successCallback, Action<TResponse> errorCallback)
        {
            GameSparksServer.Enqueue(request, answer =>
            {
                TResponse response = (TResponse)Activator.CreateInstance(typeof(TResponse), answer);
                Action<TResponse> callback = response.HasErrors ? errorCallback : successCallback;
                if (callback != null)
                    callback(response);
            });
        }

        protected TRequest Set(string key, object value)
        {
            request.BaseData[key] = value;
            return (TRequest)this;
        }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        public AccountDetailsRequest() : base(".AccountDetailsRequest") { }
    }

    public class BuyVirtualGoodsRequest : GSTypedRequest<BuyVirtualGoodsRequest, BuyVirtualGoodResponse>
    {
        public BuyVirtualGoodsRequest() : base(".BuyVirtualGoodsRequest") { }

        public BuyVirtualGoodsRequest SetCurrencyShortCode(string currencyShortCode) { return Set("currencyShortCode", currencyShortCode); }
        public BuyVirtualGoodsRequest SetQuantity(long quantity) { return Set("quantity", quantity); }
        public BuyVirtualGoodsRequest SetShortCode(string shortCode) { return Set("shortCode", shortCode); }
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest") { }

        public DeviceAuthenticationRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
        public DeviceAuthenticationRequest SetSegments(GSRequestData segments) { return Set("segments", segments); }
    }

    public class GetDownloadableRequest : GSTypedRequest<GetDownloadableRequest, GetDownloadableResponse>
    {
        public GetDownloadableRequest() : base(".GetDownloadableRequest") { }

        public GetDownloadableRequest SetShortCode(string shortCode) { return Set("shortCode", shortCode); }
    }

    public class GetPropertySetRequest : GSTypedRequest<GetPropertySetRequest, GetPropertySetResponse>
    {
        public GetPropertySetRequest() : base(".GetPropertySetRequest") { }

        public GetPropertySetRequest SetPropertySetShortCode(string propertySetShortCode) { return Set("propertySetShortCode", propertySetShortCode); }
    }

    public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public GooglePlayBuyGoodsRequest() : base(".GooglePlayBuyGoodsRequest") { }

        public GooglePlayBuyGoodsRequest SetSignature(string signature) { return Set("signature", signature); }
        public GooglePlayBuyGoodsRequest SetSignedData(string signedData) { return Set("signedData", signedData); }
    }

    public class IOSBuyGoodsRequest : GSTypedRequest<IOSBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public IOSBuyGoodsRequest() : base(".IOSBuyGoodsRequest") { }

        public IOSBuyGoodsRequest SetReceipt(string receipt) { return Set("receipt", receipt); }
    }

    public class ListVirtualGoodsRequest : GSTypedRequest<ListVirtualGoodsRequest, ListVirtualGoodsResponse>
    {
        public ListVirtualGoodsRequest() : base(".ListVirtualGoodsRequest") { }

        public ListVirtualGoodsRequest SetTags(List<string> tags) { return Set("tags", tags); }
    }

    /// <summary>A custom event: the key picks the server's handler, the attributes are its input.</summary>
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base(".LogEventRequest") { }

        public LogEventRequest SetEventKey(string eventKey) { return Set("eventKey", eventKey); }
        public LogEventRequest SetEventAttribute(string key, string value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, long value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, List<string> value) { return Set(key, value); }
    }
}
