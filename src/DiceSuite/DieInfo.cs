/*
 * A plain record that pairs a die with its color and the face it landed on.
 */
namespace DiceSuite
{
    public class DieInfo
    {
        public DieColor Color;
        public int LandedOn;
        public Die die;
    }
}
