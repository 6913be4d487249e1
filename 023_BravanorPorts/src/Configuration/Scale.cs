/*
 * Holds one configured scale: a required name and an active flag with a false default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Bravanor.Ports.Configuration;

public class Scale
{
    [Required]
    public string Name { get; set; }
    [DefaultValue(false)]
    public bool Active { get; set; }
}
