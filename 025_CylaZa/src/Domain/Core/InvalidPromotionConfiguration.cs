/*
 * Exception type that carries only a message, for rejected promotion configurations.
 */
using System;

namespace CylaZa.Domain.Core;

public class InvalidPromotionConfiguration : Exception
{
    public InvalidPromotionConfiguration(string message) : base(message)
    { 
    }
}
