/*
 * Turns a landed face number into the die's final rotation from stored Euler angles.
 */
using UnityEngine;

namespace DiceSuite
{
    [CreateAssetMenu(fileName = "DieAutoRotator", menuName = "DiceSuite/AutoRotator")]
    public class DieRotations : ScriptableObject
    {
        public DiceVectors rotationVectors;
        public Quaternion GetFinishedRotation(int landedOn)
        {
            // The face number indexes the array directly, so a face past its end throws.
            return Quaternion.Euler(rotationVectors.vectors[landedOn]);
        }
    }
}
