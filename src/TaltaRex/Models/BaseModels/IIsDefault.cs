/*
 * Marks a model that has a nullable ISDEFAULT integer flag.
 */
namespace TaltaRex.Models.BaseModels
{
    public interface IIsDefault
    {
        int? ISDEFAULT { get; set; }
    }
}
