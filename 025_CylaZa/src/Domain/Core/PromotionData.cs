/*
 * Pair of a nullable Type and a description; both default to null.
 */
using System;

namespace CylaZa.Domain.Core;

public struct PromotionData
{
   public Type? Type { get; set; }
   public string? Description { get; set; }     
}
