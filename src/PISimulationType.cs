/*
 * Names the simulation levels that FishingGearMgr passes to its PISimulation; zero is
 * NoSimulation.
 */
namespace Lornevia.EquipmentManagement
{
    public enum PISimulationType
    {
        NoSimulation = 0,
        TwinSpread_HeigthDepth = 1,
        Geometry = 2,
        Vertical_Geometry1 = 3,
        Vertical_Geometry2 = 4
    }
}
