namespace Norvetor.MBox.MBox_SensorSpace
{
    public partial class MBox_Sensor
    {
        /// <summary>
        /// Gives a new instance a clean start: nothing is received and the readings are invalid until the device answers
        /// </summary>
        private static void InitializeInstance(MBox_Sensor instance)
        {
            // Both are static members, so this reset applies to every instance at once, not only
            // to the new one.
            receivedata = false;
            InvalidateTicket();
        }
    }
}
