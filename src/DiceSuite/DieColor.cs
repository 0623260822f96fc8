using UnityEngine;

namespace DiceSuite
{
    /// <summary>
    /// Per-colour asset: prefab, slot positions and face rotations.
    /// </summary>
    [CreateAssetMenu(fileName = "DieColor", menuName = "DiceSuite/new Die Color")]
    public class DieColor : ScriptableObject
    {
        [HideInInspector] public int index;
        public GameObject DicePrefab;
        public DiceVectors PositionVectors;
        public DieRotations RotationVectors;

        [Tooltip("-1 uses PositionVectors.vectors.Length")]
        public int LimitDieTo = -1;

        /// <summary>
        /// <paramref name="value"/> is capped based upon LimitDieTo. This is useful when working with a specific color of Dice that doesnt have all 20 dice.
        /// </summary>
        /// <returns>0 if parameter value &lt; 1. LimitDieTo (or PositionVectors.vectors.Length if LimitDieTo &lt; 1) if value &gt;= LimitDieTo.
        /// <br/>
        /// Will return the parameter <paramref name="value"/> when <paramref name="value"/> is (a) less than LimitDieTo and (b) more than 0.</returns>
        public int LimitDieValue(int value)
        {
            // LimitDieTo below 1 means no limit beyond the number of slot positions.
            int maxValue = LimitDieTo < 1 ? PositionVectors.vectors.Length : LimitDieTo;

            if (value >= maxValue)
            {
                return maxValue;
            }
            else if (value <= 0)
            {
                return 0;
            }
            else
            {
                return value;
            }
        }
    }
}
