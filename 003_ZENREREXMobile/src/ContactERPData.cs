/*
 * Holds a contact's accounting and sales data as plain properties with no logic: open items,
 * credit and payment information, and sales figures grouped in dictionaries keyed by short values.
 * Nested classes give the row types for monthly turnover, open items, documents, product group
 * turnover and top products.
 */
using ZENREREX.Mobile.Server;

namespace ZENREREX.Mobile
{
    ///<summary>Represents ERP data of a contact in CRM.</summary>
    ///<remarks>Is included in <see cref="ZENREREX.Mobile.Contact"/>.</remarks>
    public class ContactERPData
    {
        public string AccountingSource { get; set; }
        public DateTime? AccountingUpdatedAt { get; set; }
        public string AccountingCurrencySymbol { get; set; }
        /// <summary>
        /// This list may be null as well as empty, like the other collections here, since nothing
        /// in this class initializes them.
        /// </summary>
        public List<OpenItem> OpenItems { get; set; }

        public double? CreditLimit { get; set; }
        public bool? IsBanned { get; set; }
        public DateTime? LastReminder { get; set; }
        public string PaymentPractice { get; set; }
        public string PaymentBehavior { get; set; }

        public string SalesSource { get; set; }

        public DateTime? SalesUpdatedAt { get; set; }

        public string SalesCurrencySymbol { get; set; }

        /// <summary>
        /// An outer short key maps to an inner dictionary whose short keys each map to one
        /// MonthlyTurnover. A lookup therefore needs both keys, and either level may be missing.
        /// </summary>
        public Dictionary<short, Dictionary<short, MonthlyTurnover>> MonthlyTurnovers { get; set; }

        /// <summary>
        /// Each short key maps to a list of rows rather than a single entry; TopProducts and
        /// Documents use the same key type.
        /// </summary>
        public Dictionary<short, List<ProductGroupTurnover>> ProductGroupTurnovers { get; set; }

        public Dictionary<short, List<TopProduct>> TopProducts { get; set; }

        public Dictionary<short, List<Document>> Documents { get; set; }

        public class MonthlyTurnover
        {
            public double? Turnover { get; set; }


            public double? Revenue { get; set; }

        }

        public class OpenItem
        {

            public DateTime? Date { get; set; }

            public DateTime? DueDate { get; set; }


            public string DocumentNo { get; set; }

            public string DocumentType { get; set; }

            public double? TotalAmount { get; set; }

            public double? OpenAmount { get; set; }
        }

        public class Document
        {
            public DateTime? Date { get; set; }

            public string DocumentNo { get; set; }

            public string DocumentType { get; set; }

            public double? TotalNet { get; set; }

            public double? TotalGross { get; set; }
        }

        public class ProductGroupTurnover
        {

            public string ProductGroup { get; set; }

            public double? Turnover { get; set; }
        }

        public class TopProduct
        {
            public double? Amount { get; set; }

            public string Description { get; set; }

            public string ProductNo { get; set; }

            public double? Turnover { get; set; }

        }
    }
}
