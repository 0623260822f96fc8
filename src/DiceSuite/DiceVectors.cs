/*
 * Asset holding one vector array, read as home positions or face rotations.
 */
using UnityEngine;

namespace DiceSuite
{
    [CreateAssetMenu(fileName = "DiceVectors", menuName = "DiceSuite/DiceVectors")]
    public class DiceVectors : ScriptableObject
    {
        public Vector3[] vectors;
    }
}
