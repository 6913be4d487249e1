/*
 * Holds one configured printer: a required name and an active flag marked with a false default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Bravanor.Ports.Configuration;

public class Printer
{ 
    [Required]
    public string Name { get; set; }
    [DefaultValue(false)]
    public bool Active { get; set; }
}
