/*
 * Progress snapshot for transfer callbacks; downloads leave Total unset.
 */
namespace GarroTra.Core.Communication
{
    public class ProgressInfo
    {
        public long Finished { get; set; }
        public double Percent { get; set; }
        public long Total { get; set; }
    }
}
