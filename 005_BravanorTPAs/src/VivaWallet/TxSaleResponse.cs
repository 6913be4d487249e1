/*
 * Parses a pipe-separated sale reply into string properties by position. Every property is first
 * set to empty, so none is null after Parse. The first 22 fields are filled only when there are at
 * least 22 items, and the four receipt fields only when there are at least 26. A message with 22
 * to 25 items gets the core fields and empty receipt fields, and a shorter one gets nothing.
 */
using System;

namespace Bravanor.TPAs.VivaWallet;

public class TxSaleResponse
{
  public string MsgLength { get; set; }
  public string SeqTxnId { get; set; }
  public string MsgTypeResp { get; set; }
  public string MsgCodeResp { get; set; }
  public string RespCodeResp { get; set; }
  public string RespMessageResp { get; set; }
  public string CardTypeResp { get; set; }
  public string AccNumberResp { get; set; }
  public string RefNumResp { get; set; }
  public string AuthCodeResp { get; set; }
  public string BatchNumResp { get; set; }
  public string AmountResp { get; set; }
  public string MsgOptResp { get; set; }
  public string TipAmountResp { get; set; }
  public string ForeignAmountResp { get; set; }
  public string ForeignCurrencyCode { get; set; }
  public string ExchangeRateInclMarkupResp { get; set; }
  public string DccMarkupPercentage { get; set; }
  public string DccExchangeDateOfRateResp { get; set; }
  public string EftTidResp { get; set; }
  public string OrderCode { get; set; }
  public string ShortOrderCode { get; set; }
  public string MerchantReceiptPAN { get; set; }
  public string CardholderReceiptPAN { get; set; }
  public string CardholderReceiptText { get; set; }
  public string TransactionReceiptAcquirerZone { get; set; }

  public static TxSaleResponse Parse(string str)
  {
    TxSaleResponse obj = new TxSaleResponse();
    // str must not be null. An empty string splits into one empty item, which is below the
    // threshold, so every field stays empty.
    String[] items = str.Split('|');

    obj.MsgLength = string.Empty;
    obj.SeqTxnId = string.Empty;
    obj.MsgTypeResp = string.Empty;
    obj.MsgCodeResp = string.Empty;
    obj.RespCodeResp = string.Empty;
    obj.RespMessageResp = string.Empty;
    obj.CardTypeResp = string.Empty;
    obj.AccNumberResp = string.Empty;
    obj.RefNumResp = string.Empty;
    obj.AuthCodeResp = string.Empty;
    obj.BatchNumResp = string.Empty;
    obj.AmountResp = string.Empty;
    obj.MsgOptResp = string.Empty;
    obj.TipAmountResp = string.Empty;
    obj.ForeignAmountResp = string.Empty;
    obj.ForeignCurrencyCode = string.Empty;
    obj.ExchangeRateInclMarkupResp = string.Empty;
    obj.DccMarkupPercentage = string.Empty;
    obj.DccExchangeDateOfRateResp = string.Empty;
    obj.EftTidResp = string.Empty;
    obj.OrderCode = string.Empty;
    obj.ShortOrderCode = string.Empty;
    obj.MerchantReceiptPAN = string.Empty;
    obj.CardholderReceiptPAN = string.Empty;
    obj.CardholderReceiptText = string.Empty;
    obj.TransactionReceiptAcquirerZone = string.Empty;

    // For example, exactly 22 items fill MsgLength through ShortOrderCode by index 0–21. Items
    // past index 25 are ignored.
    if (items != null && items.Length > 21)
    {
      obj.MsgLength = items[0];
      obj.SeqTxnId = items[1];
      obj.MsgTypeResp = items[2];
      obj.MsgCodeResp = items[3];
      obj.RespCodeResp = items[4];
      obj.RespMessageResp = items[5];
      obj.CardTypeResp = items[6];
      obj.AccNumberResp = items[7];
      obj.RefNumResp = items[8];
      obj.AuthCodeResp = items[9];
      obj.BatchNumResp = items[10];
      obj.AmountResp = items[11];
      obj.MsgOptResp = items[12];
      obj.TipAmountResp = items[13];
      obj.ForeignAmountResp = items[14];
      obj.ForeignCurrencyCode = items[15];
      obj.ExchangeRateInclMarkupResp = items[16];
      obj.DccMarkupPercentage = items[17];
      obj.DccExchangeDateOfRateResp = items[18];
      obj.EftTidResp = items[19];
      obj.OrderCode = items[20];
      obj.ShortOrderCode = items[21];

      // The receipt fields are all-or-nothing: 23 to 25 items leave all four empty rather than
      // filling some of them.
      if (items.Length > 25)
      {
        obj.MerchantReceiptPAN = items[22];
        obj.CardholderReceiptPAN = items[23];
        obj.CardholderReceiptText = items[24];
        obj.TransactionReceiptAcquirerZone = items[25];
      }
    }

    return obj;
  }
}
