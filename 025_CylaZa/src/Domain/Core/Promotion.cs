/*
 * Attribute placed only on classes that tags each one with an integer promotion code and a
 * description.
 */
using System;
using CylaZa.Domain.Extensions;

namespace CylaZa.Domain.Core;

[AttributeUsage(AttributeTargets.Class)]
public class Promotion : Attribute
{
    public readonly int Code;
    public readonly string Description;

    public Promotion(int code, string description)
    {
        this.Code = code;
        this.Description = description;
    }
}
