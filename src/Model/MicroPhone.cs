/*
 * Pairs a device index, accepted by SetMicroPhone, with its name.
 */
namespace LanleVel.Record.Model
{
    public class MicroPhone
    {
        public int IndexKey { get; set; }
        public string Name { get; set; }
    }
}
