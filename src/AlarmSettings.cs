namespace Lornevia.EquipmentManagement
{
    /// <summary>
    /// A sensor's alarm limits and flags, indexed by the value's index in its library entry.
    /// </summary>
    public class AlarmSettings
    {
        private const int LibrarySlots = 6;

        public double[] AlarmLimitHi = new double[LibrarySlots];
        public double[] AlarmLimitLo = new double[LibrarySlots];
        public int[] AlarmAudio = new int[LibrarySlots];
        public int[] AlarmMessage = new int[LibrarySlots];
    }
}
