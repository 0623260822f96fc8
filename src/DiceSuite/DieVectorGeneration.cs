/*
 * Editor context-menu tools that fill a DiceVectors asset in list order, with world positions or
 * with rotations as Euler angles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DiceSuite
{
    public class DieVectorGeneration : MonoBehaviour
    {
        public List<GameObject> GameObjects;
        public DiceVectors VectorSO;
        [ContextMenu("Setup Using Position")]
        public void SetupVectors()
        {
            // The array is replaced, so earlier vectors in the asset are lost; each object fills
            // the slot at its list index.
            VectorSO.vectors = new Vector3[GameObjects.Count];
            for (int i = 0; i < GameObjects.Count; i++)
            {
                VectorSO.vectors[i] = GameObjects[i].transform.position;
            }
        }
        [ContextMenu("Setup Using Rotation")]
        public void SetupRotators()
        {
            // Slot 0 is left at zero and the list's objects fill slots 1 on, so the face number
            // indexes directly.
            VectorSO.vectors = new Vector3[GameObjects.Count + 1];
            for (int i = 0; i < GameObjects.Count; i++)
            {
                // For example, six objects give a seven-slot array, with object 0 stored at slot 1
                // for face 1.
                VectorSO.vectors[i + 1] = GameObjects[i].transform.rotation.eulerAngles;
            }
        }
    }
}
