/*
 * Builds the rows for one screen of a contact's ERP data, such as accounting, sales, open items
 * and yearly figures. The layout comes from the kind passed to the constructor. GetElements
 * switches on that kind and turns the constructor's values into header, label and two-line rows.
 * Some rows get click handlers that open a new ContactERPContainer for a chosen year, open item or
 * document, passing the same ERP data along. All state is set once in the constructor and only
 * read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using ZENREREX.Mobile.Containers;
using ZENREREX.Mobile.Elements;

namespace ZENREREX.Mobile.Lists
{
	/// <summary>
	/// Each case of GetElements reads only some of the constructor values: openItem only in the
	/// OpenItem case, document only in the Document case, and the year field only in the Year case.
	/// </summary>
	public class ContactERPList : GroupedList
	{
		/// <summary>
		/// The OpenItem and Document cases read openItem and document without a null check, so
		/// callers asking for those kinds must supply them. For the other kinds those arguments are
		/// not read.
		/// </summary>
		public ContactERPList(ContactERPData erpData, ContactERPData.OpenItem openItem, ContactERPData.Document document, ContactERPContainer.Kinds kind, int year)
		{
			this.erpData = erpData;
			this.openItem = openItem;
			this.document = document;
			this.kind = kind;
			this.year = year;

			// Pull-to-refresh is turned off because GetElements builds rows only from the data
			// handed to the constructor.
			PullToRefresh = false;
		}


		#region Properties

		/// <summary>
		/// Read-only accessors over the constructor values, which never change after construction.
		/// </summary>
		public ContactERPData ERPData
		{
			get { return erpData; }
		}

		public ContactERPData.OpenItem OpenItem
		{
			get { return openItem; }
		}

		public ContactERPData.Document Document
		{
			get { return document; }
		}

		public ContactERPContainer.Kinds Kind
		{
			get { return kind; }
		}

		public int Year
		{
			get { return year; }
		}

		#endregion


		#region Methods

		/// <summary>
		/// Has no await outside its click handlers, so it runs to completion synchronously. It
		/// returns an empty list when erpData is null, or when kind matches none of the five cases.
		/// </summary>
		protected async override Task<List<IElement>> GetElements()
		{
			List<IElement> elements = new List<IElement>();

			if (erpData != null)
			{
				switch (kind)
				{
					case ContactERPContainer.Kinds.Overview:
					{
						elements.Add(new HeaderElement(Localization.GetString("ERP.Accounting")));

						// The symbol gets a leading space so it can be appended to a number
						// formatted with "N", for example 1234.5 with symbol "€" becomes "1,234.50
						// €" in an English culture. With no symbol, the bare number is shown.
						string accountingCurrencySymbol;
						if (erpData.AccountingCurrencySymbol != null)
						{
							accountingCurrencySymbol = " " + erpData.AccountingCurrencySymbol;
						}
						else
						{
							accountingCurrencySymbol = "";
						}

						// If the trimmed source is empty, the localized lowercase "Unknown" is
						// shown instead.
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.Source"),
							Color.ForegroundGray,
							Text.Trim(erpData.AccountingSource).Length > 0 ? Text.Trim(erpData.AccountingSource) : Localization.GetStringLower("Unknown"),
							Color.Foreground) { Clickable = false });

						string accountingUpdatedAt;
						// A missing accounting timestamp shows the localized "current" text
						// instead of a date.
						if (erpData.AccountingUpdatedAt != null)
						{
							accountingUpdatedAt = Global.DateTimeToString(erpData.AccountingUpdatedAt.Value);
						}
						else
						{
							accountingUpdatedAt = Localization.GetString("ERP.LastUpdatedCurrent");
						}
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.LastUpdated"),
							Color.ForegroundGray,
							accountingUpdatedAt,
							Color.Foreground) { Clickable = false });

						// A header with empty text serves only as a visual gap between row groups.
						elements.Add(new HeaderElement(""));

						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.CreditLimit"),
							Color.ForegroundGray,
							erpData.CreditLimit != null ? erpData.CreditLimit.Value.ToString("N") + accountingCurrencySymbol : Localization.GetStringLower("NotSpecified"),
							Color.Foreground) { Clickable = false });
						// IsBanned is compared with true, so both false and null display "No".
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.IsBanned"),
							Color.ForegroundGray,
							erpData.IsBanned == true ? Localization.GetStringLower("Yes") : Localization.GetStringLower("No"),
							Color.Foreground) { Clickable = false });

						// Optional rows are left out entirely when their value is null, rather
						// than shown as "Unknown".
						if (erpData.LastReminder != null)
						{
							elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.LastReminder"),
								Color.ForegroundGray,
								Global.DateToString(erpData.LastReminder.Value),
								Color.Foreground) { Clickable = false });
						}

						if (erpData.PaymentPractice != null)
						{
							elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.PaymentPractice"),
								Color.ForegroundGray,
								erpData.PaymentPractice,
								Color.Foreground) { Clickable = false });
						}
						if (erpData.PaymentBehavior != null)
						{
							elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.PaymentBehavior"),
								Color.ForegroundGray,
								erpData.PaymentBehavior,
								Color.Foreground) { Clickable = false });
						}

						elements.Add(new HeaderElement(""));

						// Opens a container listing every open item, passing erpData along so that
						// screen needs no new data.
						LabelElement el = new LabelElement(Localization.GetString("ERP.OpenItems"));
						el.Clicked += async delegate {
							ContactERPContainer d = new ContactERPContainer(erpData, ContactERPContainer.Kinds.OpenItems);
							await d.Show(el);
						};
						elements.Add(el);

						// Same as above, but with the DueOpenItems kind, which filters the open
						// items to those already due.
						el = new LabelElement(Localization.GetString("ERP.DueOpenItems"));
						el.Clicked += async delegate {
							ContactERPContainer d = new ContactERPContainer(erpData, ContactERPContainer.Kinds.DueOpenItems);
							await d.Show(el);
						};
						elements.Add(el);

						// The sales section repeats the source and last-updated layout of the
						// accounting section, using the Sales* fields and the sales currency
						// symbol.
						elements.Add(new HeaderElement(Localization.GetString("ERP.Sales")));

						string salesCurrencySymbol;
						if (erpData.SalesCurrencySymbol != null)
						{
							salesCurrencySymbol = " " + erpData.SalesCurrencySymbol;
						}
						else
						{
							salesCurrencySymbol = "";
						}

						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.Source"),
							Color.ForegroundGray,
							Text.Trim(erpData.SalesSource).Length > 0 ? Text.Trim(erpData.SalesSource) : Localization.GetStringLower("Unknown"),
							Color.Foreground) { Clickable = false });

						string salesUpdatedAt;
						if (erpData.SalesUpdatedAt != null)
						{
							salesUpdatedAt = Global.DateTimeToString(erpData.SalesUpdatedAt.Value);
						}
						else
						{
							salesUpdatedAt = Localization.GetString("ERP.LastUpdatedCurrent");
						}
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.LastUpdated"),
							Color.ForegroundGray,
							salesUpdatedAt,
							Color.Foreground) { Clickable = false });

						elements.Add(new HeaderElement(""));

						// Shows the current year and the two before it, newest first. With current
						// year Y, the rows are Y, Y-1 and Y-2. This local year hides the year
						// field inside the loop.
						for (int year = DateTime.Now.Year; year >= DateTime.Now.Year - 2; year--)
						{
							double totalTurnover = 0;
							double totalRevenue = 0;
							// MonthlyTurnovers is keyed by Int16 years and then Int16 months,
							// hence the conversions. Months missing from the map, and null
							// turnover or revenue values, each count as zero. A year absent from
							// the map shows 0.00.
							if (erpData.MonthlyTurnovers != null && erpData.MonthlyTurnovers.ContainsKey(Convert.ToInt16(year)))
							{
								for (Int16 month = 1; month <= 12; month++)
								{
									if (erpData.MonthlyTurnovers[Convert.ToInt16(year)].ContainsKey(Convert.ToInt16(month)))
									{
										totalTurnover += erpData.MonthlyTurnovers[Convert.ToInt16(year)][(month)].Turnover ?? 0;
										totalRevenue += erpData.MonthlyTurnovers[Convert.ToInt16(year)][(month)].Revenue ?? 0;
									}
								}
							}

							// A C# for loop has one variable shared by all iterations, so each
							// click handler captures this per-iteration copy. If year were
							// captured directly, every row would open year Y-3, the value left
							// after the loop ends.
							int year2 = year;
							ImageLabelWithLowerLeftAndRightLabelsElement el2 = new ImageLabelWithLowerLeftAndRightLabelsElement(null,
								year.ToString(),
								Color.Foreground,
								totalTurnover.ToString("N") + salesCurrencySymbol,
								Color.Foreground,
								Localization.GetString("ERP.Revenue"),
								Color.ForegroundGray,
								totalRevenue.ToString("N") + salesCurrencySymbol,
								Color.ForegroundGray) { HideEmptyImage = true };
							el2.Clicked += async delegate {
								ContactERPContainer d = new ContactERPContainer(erpData, ContactERPContainer.Kinds.Year, year2);
								await d.Show(el2);
							};
							elements.Add(el2);
						}

						break;
					}

					// Both kinds share one layout. The only differences are the header text and
					// the due-date filter below.
					case ContactERPContainer.Kinds.OpenItems:
					case ContactERPContainer.Kinds.DueOpenItems:
					{
						if (kind == ContactERPContainer.Kinds.DueOpenItems)
						{
							elements.Add(new HeaderElement(Localization.GetString("ERP.DueOpenItems")));
						}
						else
						{
							elements.Add(new HeaderElement(Localization.GetString("ERP.OpenItems")));
						}


						// The key is the item's date as yyyyMMdd plus a new GUID. Items therefore
						// sort by date ascending, and two items on the same date still get
						// distinct keys, so SortedList.Add cannot throw on a duplicate. Undated
						// items use DateTime.MinValue ("00010101") and sort first. Items with
						// equal dates appear in random relative order.
						SortedList<string, ContactERPData.OpenItem> openItems = new SortedList<string, ContactERPData.OpenItem>();

						if (erpData.OpenItems != null && erpData.OpenItems.Count > 0)
						{
							foreach (ContactERPData.OpenItem openItem in erpData.OpenItems)
							{
								// For due items, only those with a due date on or before today are
								// kept. Items without a due date are dropped.
								if (kind== ContactERPContainer.Kinds.DueOpenItems && (openItem.DueDate == null || openItem.DueDate.Value.Date > DateTime.Now.Date))
								{
									continue;
								}

								openItems.Add((openItem.Date ?? DateTime.MinValue).ToString("yyyyMMdd") + Guid.NewGuid().ToString(), openItem);
							}
						}

						string accountingCurrencySymbol;
						if (erpData.AccountingCurrencySymbol != null)
						{
							accountingCurrencySymbol = " " + erpData.AccountingCurrencySymbol;
						}
						else
						{
							accountingCurrencySymbol = "";
						}

						// The accounting currency is used here, since open items belong to the
						// accounting side.
						foreach (ContactERPData.OpenItem openItem in openItems.Values)
						{
							// The handler captures this local copy, so each row opens its own
							// item.
							ContactERPData.OpenItem oi = openItem;
							LabelWithRightLabelElement el = new LabelWithRightLabelElement(openItem.DocumentNo,
								Color.ForegroundGray,
								(openItem.OpenAmount ?? 0).ToString("N") + accountingCurrencySymbol,
								Color.Foreground);
							el.Clicked += async delegate {
								ContactERPContainer d = new ContactERPContainer(erpData, oi);
								await d.Show(el);
							};
							elements.Add(el);
						}

						break;
					}

					// Builds four sections for the single year given to the constructor: monthly
					// figures, documents, product groups and top products.
					case ContactERPContainer.Kinds.Year:
					{
						elements.Add(new HeaderElement(Localization.GetString("ERP.MonthlyTurnovers")));

						string salesCurrencySymbol;
						if (erpData.SalesCurrencySymbol != null)
						{
							salesCurrencySymbol = " " + erpData.SalesCurrencySymbol;
						}
						else
						{
							salesCurrencySymbol = "";
						}

						// Always produces twelve rows, one per month, with zeros where no data
						// exists. The current year in the DateTime serves only to format the month
						// name in the current culture.
						for (Int16 month = 1; month <= 12; month++)
						{
							double turnover = 0;
							double revenue = 0;
							if (erpData.MonthlyTurnovers != null && erpData.MonthlyTurnovers.ContainsKey(Convert.ToInt16(year)) && erpData.MonthlyTurnovers[Convert.ToInt16(year)].ContainsKey(Convert.ToInt16(month)))
							{
								turnover = erpData.MonthlyTurnovers[Convert.ToInt16(year)][(month)].Turnover ?? 0;
								revenue = erpData.MonthlyTurnovers[Convert.ToInt16(year)][(month)].Revenue ?? 0;
							}

							elements.Add(new ImageLabelWithLowerLeftAndRightLabelsElement( null,
								new DateTime(DateTime.Now.Year, month, 1).ToString("MMMM"),
								Color.Foreground,
								turnover.ToString("N") + salesCurrencySymbol,
								Color.Foreground,
								Localization.GetString("ERP.Revenue"),
								Color.ForegroundGray,
								revenue.ToString("N") + salesCurrencySymbol,
								Color.ForegroundGray) { Clickable = false, HideEmptyImage = true });
						}


						elements.Add(new HeaderElement(Localization.GetString("ERP.Documents")));

						// Sorted by date and then a GUID, as for open items. Only documents dated
						// within the list's year are kept, even inside that year's bucket, and
						// undated documents are skipped.
						SortedList<string, ContactERPData.Document> documents = new SortedList<string, ContactERPData.Document>();

						if (erpData.Documents != null && erpData.Documents.Count > 0 && erpData.Documents.ContainsKey(Convert.ToInt16(year)))
						{
							foreach (ContactERPData.Document document in erpData.Documents[Convert.ToInt16(year)])
							{
								if (document.Date != null && document.Date.Value.Year == year)
								{
									documents.Add((document.Date ?? DateTime.MinValue).ToString("yyyyMMdd") + Guid.NewGuid().ToString(), document);
								}
							}
						}

						foreach (ContactERPData.Document document in documents.Values)
						{
							// The handler captures this local copy of the document. The copy is
							// named d2 because d already names it.
							ContactERPData.Document d = document;
							ImageLabelWithLowerLeftAndRightLabelsElement el2 = new ImageLabelWithLowerLeftAndRightLabelsElement(null,
								Text.Trim(document.DocumentNo),
								Color.Foreground,
								document.Date == null ? "" : Global.DateToString(document.Date.Value),
								Color.Foreground,
								Text.Trim(document.DocumentType),
								Color.ForegroundGray,
								(document.TotalGross ?? 0).ToString("N") + salesCurrencySymbol,
								Color.ForegroundGray);
							el2.HideEmptyImage = true;
							el2.Clicked += async delegate {
								ContactERPContainer d2 = new ContactERPContainer(erpData, d);
								await d2.Show(el2);
							};
							elements.Add(el2);
						}


						elements.Add(new HeaderElement(Localization.GetString("ERP.ProductGroupTurnovers")));

						SortedList<string, ContactERPData.ProductGroupTurnover> productGroupTurnovers = new SortedList<string, ContactERPData.ProductGroupTurnover>();

						// Turnovers are formatted with "N" and left-padded with '0' to 20
						// characters, so string order follows numeric order. For example,
						// "1,234.00" becomes "0000000000001,234.00", which sorts after
						// "00000000000000999.00". The GUID suffix keeps equal turnovers from
						// colliding.
						if (erpData.ProductGroupTurnovers != null && erpData.ProductGroupTurnovers.Count > 0 && erpData.ProductGroupTurnovers.ContainsKey(Convert.ToInt16(year)))
						{
							foreach (ContactERPData.ProductGroupTurnover productGroupTurnover in erpData.ProductGroupTurnovers[Convert.ToInt16(year)])
							{
								productGroupTurnovers.Add((productGroupTurnover.Turnover ?? 0).ToString("N").PadLeft(20, '0') + Guid.NewGuid().ToString(), productGroupTurnover);
							}
						}

						// The list is walked backwards to show the largest turnover first.
						for (int i = productGroupTurnovers.Count-1;i>=0;i--)
						{
							ContactERPData.ProductGroupTurnover productGroupTurnover = productGroupTurnovers.Values[i];
							elements.Add(new LabelWithRightLabelElement(Text.Trim(productGroupTurnover.ProductGroup),
								Color.ForegroundGray,
								(productGroupTurnover.Turnover ?? 0).ToString("N") + salesCurrencySymbol,
								Color.Foreground) { Clickable = false });
						}


						elements.Add(new HeaderElement(Localization.GetString("ERP.TopProducts")));

						SortedList<string, ContactERPData.TopProduct> topProducts = new SortedList<string, ContactERPData.TopProduct>();

						// Top products use the same padded-turnover key as product groups and are
						// likewise listed in descending order.
						if (erpData.TopProducts != null && erpData.TopProducts.Count > 0 && erpData.TopProducts.ContainsKey(Convert.ToInt16(year)))
						{
							foreach (ContactERPData.TopProduct topProduct in erpData.TopProducts[Convert.ToInt16(year)])
							{
								topProducts.Add((topProduct.Turnover ?? 0).ToString("N").PadLeft(20, '0') + Guid.NewGuid().ToString(), topProduct);
							}
						}

						for (int i = topProducts.Count - 1; i >= 0; i--)
						{
							ContactERPData.TopProduct topProduct = topProducts.Values[i];
							// The label combines the product number and description as "number -
							// description" when both are non-empty, and otherwise uses whichever
							// one is present. If both are empty, the label is empty.
							string description = Text.Trim(topProduct.ProductNo);
							if (description.Length > 0)
							{
								if (Text.Trim(topProduct.Description).Length > 0)
								{
									description += " - " + Text.Trim(topProduct.Description);
								}
							}
							else
							{
								description = Text.Trim(topProduct.Description);
							}

							elements.Add(new LabelWithRightLabelElement(description,
								Color.ForegroundGray,
								(topProduct.Turnover ?? 0).ToString("N") + salesCurrencySymbol,
								Color.Foreground) { Clickable = false });
						}

						break;
					}

					// Detail view of one open item. Each missing value shows the localized
					// "Unknown" instead of leaving the row out, and amounts use the accounting
					// currency.
					case ContactERPContainer.Kinds.OpenItem:
					{
						elements.Add(new HeaderElement(Localization.GetString("ERP.OpenItem")));

						string accountingCurrencySymbol;
						if (erpData.AccountingCurrencySymbol != null)
						{
							accountingCurrencySymbol = " " + erpData.AccountingCurrencySymbol;
						}
						else
						{
							accountingCurrencySymbol = "";
						}

						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.DocumentNo"),
							Color.ForegroundGray,
							Text.Trim(openItem.DocumentNo).Length > 0 ? Text.Trim(openItem.DocumentNo) : Localization.GetStringLower("Unknown"),
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.DocumentType"),
							Color.ForegroundGray,
							Text.Trim(openItem.DocumentType).Length > 0 ? Text.Trim(openItem.DocumentType) : Localization.GetStringLower("Unknown"),
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("Date"),
							Color.ForegroundGray,
							openItem.Date == null ? Localization.GetStringLower("Unknown") : Global.DateToString(openItem.Date.Value),
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("DueDate"),
							Color.ForegroundGray,
							openItem.DueDate == null ? Localization.GetStringLower("Unknown") : Global.DateToString(openItem.DueDate.Value),
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.TotalAmount"),
							Color.ForegroundGray,
							openItem.TotalAmount == null ? Localization.GetStringLower("Unknown") : openItem.TotalAmount.Value.ToString("N") + accountingCurrencySymbol,
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.OpenAmount"),
							Color.ForegroundGray,
							openItem.OpenAmount == null ? Localization.GetStringLower("Unknown") : openItem.OpenAmount.Value.ToString("N") + accountingCurrencySymbol,
							Color.Foreground) { Clickable = false });

						break;
					}

					// Detail view of one sales document. It uses the same "Unknown" fallbacks as
					// the open item view, but amounts use the sales currency.
					case ContactERPContainer.Kinds.Document:
					{
						elements.Add(new HeaderElement(Localization.GetString("ERP.Document")));

						string salesCurrencySymbol;
						if (erpData.SalesCurrencySymbol != null)
						{
							salesCurrencySymbol = " " + erpData.SalesCurrencySymbol;
						}
						else
						{
							salesCurrencySymbol = "";
						}

						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.DocumentNo"),
							Color.ForegroundGray,
							Text.Trim(document.DocumentNo).Length > 0 ? Text.Trim(document.DocumentNo) : Localization.GetStringLower("Unknown"),
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.DocumentType"),
							Color.ForegroundGray,
							Text.Trim(document.DocumentType).Length > 0 ? Text.Trim(document.DocumentType) : Localization.GetStringLower("Unknown"),
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("Date"),
							Color.ForegroundGray,
							document.Date == null ? Localization.GetStringLower("Unknown") : Global.DateToString(document.Date.Value),
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.TotalNet"),
							Color.ForegroundGray,
							document.TotalNet == null ? Localization.GetStringLower("Unknown") : document.TotalNet.Value.ToString("N") + salesCurrencySymbol,
							Color.Foreground) { Clickable = false });
						elements.Add(new LabelWithRightLabelElement(Localization.GetString("ERP.TotalGross"),
							Color.ForegroundGray,
							document.TotalGross == null ? Localization.GetStringLower("Unknown") : document.TotalGross.Value.ToString("N") + salesCurrencySymbol,
							Color.Foreground) { Clickable = false });

						break;
					}
				}
			}

			return elements;
		}

		#endregion




		#region Private variables

		private ContactERPData erpData;
		private ContactERPData.OpenItem openItem;
		private ContactERPData.Document document;
		private ContactERPContainer.Kinds kind;
		/// <summary>
		/// Read only by the Year case. Inside the Overview year loop, a local variable of the same
		/// name hides this field.
		/// </summary>
		private int year;

		#endregion
	}
}
