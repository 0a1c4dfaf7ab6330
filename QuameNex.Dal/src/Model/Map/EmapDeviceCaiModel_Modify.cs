/*
 * Declares no members of its own, so it has exactly the six properties of EmapDeviceCaiModel.
 */
namespace QuameNex.Model.Map
{
    public class EmapDeviceCaiModel_Modify : EmapDeviceCaiModel
    {
    }
}
