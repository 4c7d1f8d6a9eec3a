/*
 * Declares a WCF service contract for payment operations: sales, voids, signature capture, invoice
 * and merchant information lookups, token storage, balance inquiry, gift card activation or
 * reload, currency validation and access token retrieval. Every operation declares ServiceFault as
 * its fault contract, so a failure can reach the client as a typed fault. Most operations pair a
 * RequestHeader with an operation-specific call object and return a matching reply type. No
 * WebInvoke attributes appear here, so unlike the REST contracts these operations carry no URI
 * templates.
 */
using Telsarel.Fortress.Libraries.Entities.Payment;
using System.Collections.Generic;
using System.ServiceModel;

namespace Telsarel.Fortress.Libraries.Contracts
{
    [ServiceContract]
    public interface IPaymentService
    {
        #region * TRANSACTIONS *

        /// <summary>
        /// The fault contract names the type a service may send in a fault; callers can catch it as
        /// FaultException of ServiceFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        BillingInvoiceReply CollectBillingInvoice(RequestHeader requestHeader, BillingInvoiceCall billingInvoice);

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        SaleReply Sale(RequestHeader requestHeader, SaleCall saleRequest);

        /// <summary>
        /// This takes its own call and reply types, separate from those of Sale.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        SaleWithReferralReply SaleWithReferral(RequestHeader requestHeader, SaleWithReferralCall saleWithReferralRequest);

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        SendSignatureCaptureReply SendSignatureCapture(RequestHeader requestHeader, SendSignatureCaptureCall sendSignatureCaptureRequest);

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        VoidReply Void(RequestHeader requestHeader, VoidCall voidRequest);

        #endregion

        #region * INFORMATION *

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        InvoiceInformationReply GetInvoiceInformation(RequestHeader requestHeader, InvoiceInformationCall invoiceInformationRequest);

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        GetVoiceCenterInformationReply GetVoiceCenterInformation(RequestHeader requestHeader, GetVoiceCenterInformationCall request);

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        GetDbaInformationReply GetDbaInformation(RequestHeader requestHeader, GetDbaInformationCall request);

        #endregion

        #region * TOKEN STORE *

        /// <summary>
        /// Takes and returns dedicated token store types.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        TokenStoreAddReply TokenStoreAdd(RequestHeader requestHeader, TokenStoreAddCall request);

        #endregion

        #region * BALANCE REQUEST *

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        BalanceInquiryReply BalanceInquiry(RequestHeader requestHeader, BalanceInquiryCall request);

        #endregion

        #region * GIFTCARD *

        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        GiftCardActivateReloadReply GiftCardActivateReload(RequestHeader requestHeader, GiftCardActivateReloadCall request);

        /// <summary>
        /// This takes a list of the same call type that GiftCardActivateReload takes singly, but
        /// returns one GiftCardBatchReply for the whole list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        GiftCardBatchReply GiftCardBatch(RequestHeader requestHeader, List<GiftCardActivateReloadCall> request);

        #endregion

        #region * UTILITY *

        /// <summary>
        /// This is the only operation that takes a raw access token instead of a RequestHeader, and
        /// it returns a plain bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        bool ValidateMerchantCurrencyCode(string accessToken, string currencyCode);

        /// <summary>
        /// The request and reply use dedicated exchange types, unlike the two retrieve operations
        /// below, which return a bare string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        TokenExchangeReply ExchangeToken(RequestHeader requestHeader, TokenExchangeCall tokenExchangeRequest);

        /// <summary>
        /// Takes an application id; in Constants, application ids are numbered differently from
        /// application group ids.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        string retrieveAccessToken(RequestHeader requestHeader, int applicationId);

        /// <summary>
        /// Has the same parameters and return type as retrieveAccessToken; only the operation name
        /// differs.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Telsarel.Communication.Hosting.ServiceFault))]
        string retrieveMerchantAccessToken(RequestHeader requestHeader, int applicationId);

        #endregion
    }
}
