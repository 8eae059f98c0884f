// Stand-in for the Hugin card payment terminal. A terminal is attached only when the environment
// variable SELFUI_HUGIN_TERMINAL names it (its terminal id). It declines every sale unless a
// test's own PresentCard call has put a card on it for the next sale.
using System;
using System.Collections.Generic;

namespace Stubs.Payments
{
    public class HuginTerminal
    {
        private static readonly Dictionary<string, HuginTerminal> Terminals = new Dictionary<string, HuginTerminal>();
        private readonly Random _random = new Random();
        private readonly object _lock = new object();
        private string _presentedCard;
        private int _stan;

        public string TerminalId { get; }
        public string MerchantId { get; }
        public string AcquirerId { get; } = "0001";
        public bool IsOpen { get; private set; }
        public int BatchNo { get; private set; } = 1;

        private HuginTerminal(string terminalId)
        {
            TerminalId = terminalId;
            MerchantId = "M" + terminalId;
        }

        /// <summary>The attached terminal, or null when none is.</summary>
        public static HuginTerminal Find()
        {
            string terminalId = Environment.GetEnvironmentVariable("SELFUI_HUGIN_TERMINAL");
            if (string.IsNullOrEmpty(terminalId))
                return null;
            lock (Terminals)
            {
                if (!Terminals.TryGetValue(terminalId, out HuginTerminal terminal))
                    Terminals[terminalId] = terminal = new HuginTerminal(terminalId);
                return terminal;
            }
        }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>A customer holds a card to the terminal; the next sale is paid with it.</summary>
        public void PresentCard(string cardNumber)
        {
            lock (_lock)
                _presentedCard = cardNumber;
        }

        public HuginSale Sale(decimal amount)
        {
            lock (_lock)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("Terminal bağlı değil.");

                string card = _presentedCard;
                _presentedCard = null;
                var sale = new HuginSale
                {
                    TerminalId = TerminalId,
                    MerchantId = MerchantId,
                    AcquirerId = AcquirerId,
                    BatchNo = BatchNo,
                    Amount = amount,
                    Time = DateTime.Now
                };
                if (string.IsNullOrEmpty(card))
                {
                    sale.ResponseCode = "91";
                    sale.Message = "KART OKUTULMADI";
                    return sale;
                }
                if (amount <= 0)
                {
                    sale.ResponseCode = "13";
                    sale.Message = "GEÇERSİZ TUTAR";
                    return sale;
                }

                sale.Approved = true;
                sale.ResponseCode = "00";
                sale.Message = "ONAYLANDI";
                sale.Stan = ++_stan;
                sale.AuthorizationCode = _random.Next(0, 1000000).ToString("D6");
                sale.ReferenceNo = $"{sale.Time:yyMMdd}{BatchNo:D3}{sale.Stan:D6}";
                sale.MaskedCard = card.Length > 10
                    ? card.Substring(0, 6) + new string('*', card.Length - 10) + card.Substring(card.Length - 4)
                    : card;
                sale.CardType = card[0] == '4' ? "VISA" : card[0] == '5' || card[0] == '2' ? "MASTERCARD" : card[0] == '9' ? "TROY" : "DİĞER";
                return sale;
            }
        }

        /// <summary>Closes the day's batch; the next sale opens the next one.</summary>
        public void EndOfDay()
        {
            lock (_lock)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("Terminal bağlı değil.");
                BatchNo++;
            }
        }
    }

    public class HuginSale
    {
        public bool Approved { get; set; }
        public string ResponseCode { get; set; }
        public string Message { get; set; }
        public decimal Amount { get; set; }
        public string MaskedCard { get; set; }
        public string CardType { get; set; }
        public string TerminalId { get; set; }
        public string MerchantId { get; set; }
        public string AcquirerId { get; set; }
        public int BatchNo { get; set; }
        public int Stan { get; set; }
        public string AuthorizationCode { get; set; }
        public string ReferenceNo { get; set; }
        public DateTime Time { get; set; }
    }
}
