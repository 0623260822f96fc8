/*
 * Collects dice entering this trigger; Remove, which DieManager hooks to AllHome, deactivates each
 * collected die and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DiceSuite
{
    public class DieRemover : MonoBehaviour
    {
		public List<Die> dieEntered;
        private void Start()
        {
            dieEntered = new List<Die>();
        }
        private void OnTriggerEnter(Collider other)
		{
			var die = other.GetComponent<Die>();
			// Colliders without a Die are ignored.
			if (die != null) dieEntered.Add(die);
		}
		public void Remove()
		{
			foreach (var die in dieEntered)
			{
				die.gameObject.SetActive(false);
			}
			dieEntered.Clear();
		}
	}
}
