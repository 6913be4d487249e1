/*
 * Describes the whole configuration record: lists of printers, TPAs, scales and cashiers, plus an
 * active flag and a key, all marked required for validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Configuration;

[Guid("68E63E1B-610B-45B3-B43A-80AFFD808471")]
public interface IZSConfigurationData
{
    [Required]
    List<Printer> Printers { get; set; }
    
    [Required]
    List<TPA> Tpas { get; set; }
    
    [Required]
    List<Scale> Scales { get; set; }
    
    [Required]
    List<Cashier> Cashiers { get; set; }
    
    [Required]
    bool IsActive { get; set; }
    [Required]
    string Key { get; set; } 
}
