/*
 * List extension for location checks: an empty list accepts every location, and otherwise only an
 * exact, case-sensitive match passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CylaZa.Domain.Extensions;

public static class Location
{
    public static bool IsValid(this List<string> locations, string location)
    {
        if (locations.Count == 0)
        {
            return true;
        }
        return locations.Contains(location);
    }
}
