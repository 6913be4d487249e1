/*
 * Settings of one promotion as read from JSON, plus the check of whether it applies at this
 * moment. IsActive combines the Active flag with a date range compared by calendar day and a daily
 * time-of-day window. Both are read from the local clock, and the method returns false at the
 * first test that fails.
 */
using System.Collections.Generic;
using System;

namespace CylaZa.Domain.Entities;

public class PromotionConfig
{
    public string Id { get; set; } = string.Empty;
    public string Origin { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public bool TaxIncluded { get; set; } = true;
    public bool Active { get; set; } = true;
    public bool IgnoreList { get; set; } = false;
    public bool Progressive { get; set; } = false;
    public int Code { get; set; } = 0;
    public DateTime StartDate { get; set; } = default!;
    public DateTime EndDate { get;set; } = default!;
    public DateTime Intervalstart { get; set; } = default!;
    public DateTime Intervalend { get; set; } = default!;
    public int Priority { get; set; } = default!;
    public bool GroupByProduct { get; set; } = false;
    public double DiscountPerc { get; set; } = 0;
    public double DiscountValue { get; set; } = 0;
    public double QtyX { get; set; } = 0;
    public double QtyY { get; set; } = 0;
    public double ValueX { get; set; } = 0;
    public double ValueY { get; set; } = 0;
    public bool UseGlobalDiscount { get; set; } = false;

    public List<string> Locations { get; set; } = new List<string>();
    public List<PromotionBaseline> Baselines { get; set; } = new List<PromotionBaseline>();
    /// <summary>
    /// Whether Items include or exclude lines depends on IgnoreList; GetFilterAll treats an empty
    /// list as no restriction.
    /// </summary>
    public List<PromotionConfigItem> Items { get; set; } = new List<PromotionConfigItem>();

    public bool IsActive()
    {
        if (!this.Active)
        {
            return false;
        }

        var now = DateTime.Now;

        // Dates are compared by calendar day and both ends are inclusive. The default DateTime
        // value fails the end-date check, so StartDate and EndDate must be set for IsActive to
        // return true.
        if (this.StartDate.Date > now.Date)
        {
            return false;
        }

        if (this.EndDate.Date < now.Date)
        {
            return false;
        }

        // Only the time part of Intervalstart and Intervalend counts, and both bounds are
        // inclusive: with a window from 08:00 to 20:00, 20:00:00 passes and 20:00:01 fails.
        if (now.TimeOfDay < this.Intervalstart.TimeOfDay)
        {
            return false;
        }

        if (now.TimeOfDay > this.Intervalend.TimeOfDay)
        {
            return false;
        }
        return true;
    }
}
