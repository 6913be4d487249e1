/*
 * Holds one configured TPA: a required name and an active flag with a false default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Bravanor.Ports.Configuration;

public class TPA
{
    [Required]
    public string Name { get; set; }
    [DefaultValue(false)]
    public bool Active { get; set; }
}
