namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// Makes the simulated readings of one sensor value; PISimulation ticks it and sends a data
    /// telegram built from it.
    /// </summary>
    public interface IValueSimulator
    {
        void Tick();

        double SensorValue { get; }

        double SensorRate { get; }

        int Quality { get; }

        string Unit { get; }
    }
}
