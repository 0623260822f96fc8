/*
 * Component holding the dice spawned for one color, filled by DieManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DiceSuite
{
    [Serializable]
    public class DiePool : MonoBehaviour
    {
        public List<Die> Pool;
    }
}
